/*
 * Owns the persisted Model and one editor view model per code type, and tracks which pivot is
 * shown. History is read from QRCodes.xml in isolated storage when the view model is built and
 * written back whole by SaveData. Selecting a saved code replaces the matching editor with one
 * that wraps that code, then moves the pivot to it. The pivot setter then marks that editor
 * Active, which sends its application bar status. Pivot 0 is the history list, and 1 to 4 are
 * text, URL, phone and email.
 */
using System;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using QRCoder.Model;
using Polenter.Serialization;
using System.IO.IsolatedStorage;
using System.IO;

namespace QRCoder.ViewModel
{
    public class MainViewModel : BaseViewModel
    {
        private QrViewModel _text;
        private QrViewModelUrl _Url;
        private QrViewModelPhone _phone;
        private QrViewModelEmail _email;

        /// <summary>
        /// Null only before LoadData runs; every other member dereferences it.
        /// </summary>
        private Model.Model _model { set; get; }
        public bool IsDataLoaded {
            get {
                return _model != null;
            }
        }

        /// <summary>
        /// Reads the saved history from isolated storage, or starts an empty model when no file
        /// exists yet or it cannot be read.
        /// </summary>
        public void LoadData()
        {
            var ss = new SharpSerializer();

            using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (iso.FileExists("QRCodes.xml"))
                {
                    using (var isoStream = iso.OpenFile("QRCodes.xml", FileMode.OpenOrCreate))
                    {
                        // Any deserialization failure starts an empty history; the unreadable file
                        // stays until the next SaveData overwrites it.
                        try
                        {
                            _model = (Model.Model)ss.Deserialize(isoStream);
                        }
                        catch (Exception)
                        {
                            _model = new Model.Model();
                        }
                    }
                }
                else
                {
                    _model = new Model.Model();
                }
            }
        }

        public void SaveData()
        {
            var ss = new SharpSerializer();
            using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // FileMode.Create truncates an existing file, so the whole model is rewritten on
                // each save.
                using (var isoStream = iso.OpenFile("QRCodes.xml", FileMode.Create))
                {
                    ss.Serialize(_model, isoStream);
                }
            }
        }

        public QrViewModel Text
        {
            get
            {
                // Created on first access from a fresh unsaved code; only SelectedPivotIndex makes
                // it Active.
                return _text ?? (_text = new QrViewModel(_model.CreateCode(QRType.Text)) { Saved = false });
            }
            private set
            {
                this._text = value;
            }
        }

        public QrViewModelUrl Url
        {
            get
            {
                return _Url ?? (_Url = new QrViewModelUrl(_model.CreateCode(QRType.Url)) { Saved = false });
            }
            private set
            {
                this._Url = value;
            }
        }

        public QrViewModelPhone Phone
        {
            get
            {
                return _phone ?? (_phone = new QrViewModelPhone(_model.CreateCode(QRType.Phone)) { Saved = false });
            }
            private set
            {
                this._phone = value;
            }
        }

        public QrViewModelEmail Email
        {
            get
            {
                return _email ?? (_email = new QrViewModelEmail(_model.CreateCode(QRType.Email)) { Saved = false });
            }
            private set
            {
                this._email = value;
            }
        }


        public MainViewModel()
        {
            // No field initializer sets _model, so this check is always true here and LoadData
            // always runs.
            if (!IsDataLoaded)
            {
                LoadData();
            }
        }

        public void FindCodeFromId(string s)
        {
            // SingleOrDefault expects ids to be unique; an id that matches no saved code does
            // nothing.
            var code = _model.Codes.SingleOrDefault(c => c.id == s);
            if (code != null)
            {
                // Restores the back-reference that serialization leaves out, so Save and Delete on
                // the reopened code reach this model.
                code._model = _model;
                if (code.Type == QRType.Text)
                {
                    Text = new QrViewModel(code) { Saved = true };
                    SelectedPivotIndex = 1;
                    this.RaisePropertyChanged("Text");
                }
                if (code.Type == QRType.Url)
                {
                    Url = new QrViewModelUrl(code) { Saved = true };
                    SelectedPivotIndex = 2;
                    this.RaisePropertyChanged("Url");
                }
                if (code.Type == QRType.Phone)
                {
                    Phone = new QrViewModelPhone(code) { Saved = true, ShowSelector = false };
                    SelectedPivotIndex = 3;
                    this.RaisePropertyChanged("Phone");
                }
                if (code.Type == QRType.Email)
                {
                    Email = new QrViewModelEmail(code) { Saved = true, ShowSelector = false };
                    SelectedPivotIndex = 4;
                    this.RaisePropertyChanged("Email");
                }
                // Raised explicitly because the SelectedPivotIndex setter raises no change
                // notification itself.
                this.RaisePropertyChanged("SelectedPivotIndex");
            }
        }

        private int _selectedPivotIndex = 0;
        public int SelectedPivotIndex
        {
            get
            {
                return _selectedPivotIndex;
            }
            set
            {
                // Setting the same index again is ignored, so editors are not reactivated and no
                // status is re-sent.
                if (_selectedPivotIndex != value)
                {
                    _selectedPivotIndex = value;
                    // Only the editor matching the index becomes Active; for value 2, Url.Active
                    // is true and the other three are false. Setting Active true calls UpdateUi,
                    // and reading these properties creates any editor not built yet.
                    Text.Active = (value == 1);
                    Url.Active = (value == 2);
                    Phone.Active = (value == 3);
                    Email.Active = (value == 4);              
                    // The history pivot has no editor, so it refreshes the list and disables every
                    // bar button itself.
                    if (value == 0)
                    {
                        this.RaisePropertyChanged("QrCodes");
                        Messenger.Default.Send(new MainPage.ApplicationBarStatus() { Pin = false, Save = false, Delete = false, New = false, SaveToHub = false });
                    }

                }
            }
        }

        public void Clear() {
            _model.Codes.Clear();
            RaisePropertyChanged("QrCodes");
        }

        /// <summary>
        /// Setter only, so a bound list selection can open that code.
        /// </summary>
        public QrViewModelList QrCode
        {
            set
            {
                FindCodeFromId(value.id);
            }
        }

        public System.Collections.Generic.List<QrViewModelList> QrCodes
        {
            get
            {
                // Builds new row wrappers on every read, so the list reflects changes only after a
                // QrCodes change is raised.
                return _model.Codes.Select(c => new QrViewModelList(c)).ToList();
            }
        }
    }
}
