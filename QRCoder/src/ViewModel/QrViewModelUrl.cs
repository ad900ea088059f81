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
                    // An address that already names its scheme, such as https://, is kept as it is.
                    if (System.Text.RegularExpressions.Regex.IsMatch(_code.QrText, "^[a-zA-Z][a-zA-Z0-9+.-]*://"))
                    {
                        return QrGenerator.Generate(_code.QrText);
                    }
                    return QrGenerator.Generate("http://" + _code.QrText);
                }
                // Blank or whitespace text yields no image rather than calling the generator.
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
