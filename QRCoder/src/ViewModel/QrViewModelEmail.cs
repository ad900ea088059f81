/*
 * Edits an e-mail code by letting the user pick a contact rather than type text. Select opens the
 * system e-mail chooser, and its completion handler writes the result into the shared code and
 * re-raises the bound properties so the image, text and bar buttons refresh. The contact's name
 * becomes FriendlyText, which the tile shows as its long text. New returns to a fresh code with
 * the selector shown again.
 */
using System;
using Microsoft.Phone.Tasks;

namespace QRCoder.ViewModel
{
    public class QrViewModelEmail : QrViewModel 
    {
        /// <summary>
        /// Saved is still false here; a reopened code is then set to hide the selector.
        /// </summary>
        public QrViewModelEmail(QRCoder.Model.QRCode code) : base(code) 
        {
            if (!this.Saved)
            {
                ShowSelector = true;
            }
        }

        /// <summary>
        /// Setting this raises no change notice, so every writer after construction raises
        /// ShowSelector itself.
        /// </summary>
        public bool ShowSelector { get; set; }

        /// <summary>
        /// Replaces the base behaviour of clearing the text; the chooser completes asynchronously,
        /// so the code changes only in chooser_Completed.
        /// </summary>
        protected override void Select()
        {
            var emailChooser = new EmailAddressChooserTask();
            emailChooser.Completed += new EventHandler<EmailResult>(chooser_Completed);
            emailChooser.Show();
        }

        void chooser_Completed(object sender, EmailResult e)
        {
            // A cancelled or failed choice leaves the code, text and selector as they were.
            if (e.TaskResult == TaskResult.OK)
            {
                // The name and e-mail address are written as a MECARD with no phone field.
                _code.QrText = QrGenerator.GenerateMECARD(e.DisplayName, null, e.Email);
                _code.FriendlyText = e.DisplayName;
                ShowSelector = false;
                this.RaisePropertyChanged("Image");
                this.RaisePropertyChanged("Text");
                this.RaisePropertyChanged("LongTileText");
                this.RaisePropertyChanged("ShowSelector");
                this.RaisePropertyChanged("IsBlank");
                // With non-blank text, the bar now offers Save, New and picture-library export,
                // and Pin unless already pinned.
                UpdateUi();
            }
        }

        public override string ShortTileText
        {
            get
            {
                return "Email";
            }
        }

        public override string LongTileText
        {
            get
            {
                return _code.FriendlyText;
            }
        }
        public override void New()
        {
            base.New();
            // base.New raised Text, Image and IsBlank but not these two, which depend on the
            // selector and FriendlyText.
            ShowSelector = true;
            this.RaisePropertyChanged("ShowSelector");
            this.RaisePropertyChanged("LongTileText");

        }

        public override string Icon
        {
            get
            {
                return "images\\021-Email.png";
            }
        }
    }
}
