/*
 * Edits a phone code by picking a contact's number through the system phone chooser instead of
 * typed text. Select starts the chooser, and the completion handler builds the code text, stores
 * the contact's name as FriendlyText for the tile and hides the selector. Each property the page
 * binds is then re-raised and the bar status resent. New starts a fresh code of the same type and
 * shows the selector again.
 */
using System;
using Microsoft.Phone.Tasks;

namespace QRCoder.ViewModel
{
    public class QrViewModelPhone : QrViewModel 
    {
        /// <summary>
        /// Saved is still false during construction, because FindCodeFromId sets Saved and
        /// ShowSelector after this runs.
        /// </summary>
        public QrViewModelPhone(QRCoder.Model.QRCode code) : base(code) 
        {
            if (!this.Saved)
            {
                ShowSelector = true;
            }
        }

        /// <summary>
        /// A plain auto-property with no notification, so each later change is followed by an
        /// explicit RaisePropertyChanged.
        /// </summary>
        public bool ShowSelector { get; set; }

        /// <summary>
        /// Overrides the base Select, which would clear the text; here nothing changes until the
        /// chooser reports back.
        /// </summary>
        protected override void Select()
        {
            var phoneNumberChooserTask = new PhoneNumberChooserTask();
            phoneNumberChooserTask.Completed += new EventHandler<PhoneNumberResult>(chooser_Completed);
            phoneNumberChooserTask.Show();
        }

        void chooser_Completed(object sender, PhoneNumberResult e)
        {
            // Only a successful choice changes anything; cancelling keeps the current code and
            // selector state.
            if (e.TaskResult == TaskResult.OK)
            {
                // The contact's name and number are written as a MECARD with no e-mail field.
                _code.QrText = QrGenerator.GenerateMECARD(e.DisplayName, e.PhoneNumber, null);
                _code.FriendlyText = e.DisplayName;
                ShowSelector = false;
                this.RaisePropertyChanged("Image");
                this.RaisePropertyChanged("Text");
                this.RaisePropertyChanged("LongTileText");
                this.RaisePropertyChanged("ShowSelector");
                this.RaisePropertyChanged("IsBlank");
                // The text is now non-blank, so the resent bar status enables Save and New unless
                // the code was already saved.
                UpdateUi();
            }
        }

        public override string ShortTileText
        {
            get
            {
                return "Phone";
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
            // base.New replaces _code, leaving FriendlyText empty, so LongTileText must be
            // re-raised along with ShowSelector.
            base.New();
            ShowSelector = true;
            this.RaisePropertyChanged("ShowSelector");
            this.RaisePropertyChanged("LongTileText");
            
        }

        public override string Icon
        {
            get
            {
                return "images\\011-Phone.png";
            }
        }
    }
}
