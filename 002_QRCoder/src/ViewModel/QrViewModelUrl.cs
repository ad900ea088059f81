namespace QRCoder.ViewModel
{
    public class QrViewModelUrl : QrViewModel 
    {
        public QrViewModelUrl(QRCoder.Model.QRCode code) : base(code) { }

        public override System.Windows.Media.ImageSource Image
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(_code.QrText))
                {
                    return QrGenerator.Generate("http://" + _code.QrText);
                }
                return null;
            }
        }

        public override string ShortTileText
        {
            get
            {
                return "Url";
            }
        }

        public override string Icon
        {
            get
            {
                return "images\\085-Connect.png";
            }
        }
    }
}
