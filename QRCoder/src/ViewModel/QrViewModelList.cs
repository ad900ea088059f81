/*
 * Read-only row for the history list. It wraps one saved code and exposes its id, an icon path and
 * headline chosen by type, the text to show, and its date. MainViewModel builds a fresh set of
 * these each time QrCodes is read. It passes a row's id back to reopen the code when that row is
 * selected.
 */
using System;
using Model = QRCoder.Model;

namespace QRCoder.ViewModel
{
    public class QrViewModelList : BaseViewModel
    {
        private Model.QRCode _code;

        public QrViewModelList(Model.QRCode code)
        {
            _code = code;
        }

        public string id
        {
            get
            {
                return _code.id;
            }
        }

        /// <summary>
        /// Unknown types fall back to the text icon, as the headline falls back to its own default.
        /// </summary>
        public string Icon
        {
            get
            {
                if (_code.Type == Model.QRType.Text)
                {
                    return "images\\308-abc.png";
                }
                if (_code.Type == Model.QRType.Url)
                {
                    return "images\\085-Connect.png";
                }
                if (_code.Type == Model.QRType.Phone)
                {
                    return "images\\011-Phone.png";
                }
                if (_code.Type == Model.QRType.Email)
                {
                    return "images\\021-Email.png";
                }
                return "images\\308-abc.png";
            }
        }
        public string Headline
        {
            get
            {
                if (_code.Type == Model.QRType.Text)
                {
                    return "Text";
                }
                if (_code.Type == Model.QRType.Url)
                {
                    return "网站网址   ";
                }
                if (_code.Type == Model.QRType.Phone)
                {
                    return "电话号码        ";
                }
                if (_code.Type == Model.QRType.Email)
                {
                    return "邮箱地址         ";
                }
                return "未知     ";

            }
        }

        public string Text
        {
            get
            {
                // FriendlyText is shown when it has content; blank or whitespace-only falls back
                // to the raw QR text.
                if (string.IsNullOrWhiteSpace(_code.FriendlyText))
                {
                    return _code.QrText;
                }
                return _code.FriendlyText;
            }
        }

        public string LastChanged
        {
            get
            {
                // Uses the current culture's short date pattern, so no time of day is shown.
                return string.Format("{0:d}", _code.LastChanged);
            }
        }
    }
}
