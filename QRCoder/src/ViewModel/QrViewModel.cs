/*
 * Editor view model for one code, used directly for plain text and as the base for the other
 * types. It receives application bar messages but acts on them only while Active, which
 * MainViewModel sets for the editor on the shown pivot. After each action it sends an
 * ApplicationBarStatus so the page enables the right buttons. Save and Pin add the wrapped code to
 * the Model list. Delete removes the code and any pinned tile, then starts a fresh code. Hub saves
 * the rendered image to the phone's picture library.
 */
using System;
using System.Windows.Input;
using System.Windows;
using System.IO;
using Microsoft.Xna.Framework.Media;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Command;
using System.Windows.Media;
using Microsoft.Phone.Tasks;
using Microsoft.Phone.Shell;
using System.Linq;

namespace QRCoder.ViewModel
{
    public class QrViewModel : BaseViewModel
    {
        private bool _active;
        public bool Active
        {
            get
            {
                return _active;
            }
            set
            {
                // Becoming active pushes this editor's button state to the bar; becoming inactive
                // sends nothing and leaves the bar to whatever is activated next.
                _active = value;
                if (_active)
                {
                    UpdateUi();
                }
            }
        }

        /// <summary>
        /// True once the code has been added to the Model list; it drives the Save and Delete
        /// button states.
        /// </summary>
        public bool Saved { set; get; }
        
        protected Model.QRCode _code;
        
        protected RelayCommand _selectCommand;

        public bool Pinned
        {
            get
            {
                // Pinned when any live tile navigates to this code's id URI.
                return ShellTile.ActiveTiles.Any(s => s.NavigationUri.ToString() == ShellTileUri);
            }
        }

        public virtual string LongTileText
        {
            get
            {
                return Text;
            }
        }

        public virtual string ShortTileText
        {
            get
            {
                return "Text";
            }
        }

        public QrViewModel(Model.QRCode code)
        {
            this._code = code;
            // Wrapping stamps LastChanged, so reopening a saved code also updates its date.
            _code.LastChanged = DateTime.Now;
            // Each instance stays registered, so the Active check in the handler is what keeps
            // hidden editors from acting.
            Messenger.Default.Register<MainPage.ApplicationBarButtons>(this, CommandFromApplicationBar);
        }

        public virtual string Icon
        {
            get
            {
                return "images\\308-abc.png";
            }
        }

        private void CommandFromApplicationBar(MainPage.ApplicationBarButtons commandType)
        {
            if (Active)
            {
                if (commandType == MainPage.ApplicationBarButtons.Pin)
                {
                    Pin();
                }
                if (commandType == MainPage.ApplicationBarButtons.Save)
                {
                    Save();
                }
                if (commandType == MainPage.ApplicationBarButtons.Delete)
                {
                    Delete();
                }
                if (commandType == MainPage.ApplicationBarButtons.New)
                {
                    New();
                }
                if (commandType == MainPage.ApplicationBarButtons.Hub)
                {
                    Hub();
                }
                UpdateUi();
            }
        }

        public bool IsBlank
        {
            get
            {
                // Whitespace-only text counts as blank, which disables most bar buttons.
                return string.IsNullOrWhiteSpace(_code.QrText);
            }
        }

        public string Text
        {
            get
            {
                return _code.QrText;
            }
            set
            {
                _code.QrText = value;
                this.RaisePropertyChanged("Image");
                this.RaisePropertyChanged("IsBlank");
                // Typing the first character makes IsBlank false, so the resent status enables
                // Save, New and the hub save.
                UpdateUi();
            }
        }

        public virtual System.Windows.Media.ImageSource Image
        {
            get
            {
                // Regenerated from the current text on every read; null when the text is empty.
                return QrGenerator.Generate(_code.QrText);
            }
        }

        public ICommand SelectCommand
        {
            get
            {
                return _selectCommand ?? (_selectCommand = new RelayCommand(Select));
            }
        }

        protected virtual void Select()
        {
            // Clears the code text and refreshes the image and text bindings.
            _code.QrText = string.Empty;
            this.RaisePropertyChanged("Image");
            this.RaisePropertyChanged("Text");
        }

        private RelayCommand _pinCommand;

        public ICommand PinCommand
        {
            get
            {
                return _pinCommand ?? (_pinCommand = new RelayCommand(Pin, CanPin));
            }
        }

        private bool CanPin()
        {
            return !Pinned;
        }

        private string ShellTileUri
        {
            get
            {
                // For a code with id X this gives "/MainPage.xaml?id=X", which
                // MainPage.OnNavigatedTo reads back to reopen the code.
                return string.Format("/MainPage.xaml?id={0}", _code.id);
            }
        }

        private void Pin()
        {
            // Saving first puts the code in the list, so the tile's id can be found when the tile
            // is opened.
            Save();
            var tileData = SecondaryTileHelper.PrepareModelTile(this);
            ShellTile.Create(new Uri(ShellTileUri, UriKind.Relative), tileData);
        }

        private void Save()
        {
            _code.SaveToStore();
            Saved = true;
        }

        private void Delete()
        {
            // The tile is removed before the code so a pinned tile cannot point to a code that is
            // no longer listed.
            if (Pinned)
            {
                var tile = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString() == ShellTileUri);
                if (tile != null)
                {
                    tile.Delete();
                }
            }
            _code.DeleteFromStore();
            
            New();
        }

        public virtual void New()
        {
            // The replacement keeps the type and model but has a new id and no text, so it is not
            // in the list until saved.
            _code = new Model.QRCode() { Type = _code.Type, _model = _code._model, LastChanged = DateTime.Now, id = Guid.NewGuid().ToString() };
            Saved = false;
            this.RaisePropertyChanged("Text");
            this.RaisePropertyChanged("Image");
            this.RaisePropertyChanged("IsBlank");
        }

        private void Hub()
        {
            if (string.IsNullOrWhiteSpace(_code.QrText))
            {
                MessageBox.Show("请在保存到图片库之前先创建一个二维码.", "保存什么?", MessageBoxButton.OK);
            }
            else
            {
                MediaLibrary library = new MediaLibrary();

                var image = QrGenerator.GenerateBitmap(_code.QrText);
                var stream = new MemoryStream();
                // Writes a full-quality JPEG of the 173-pixel image; the picture is named with
                // ShortTileText.
                image.SaveJpeg(stream, image.PixelWidth, image.PixelHeight, 0, 100);
                library.SavePicture(ShortTileText, stream.ToArray());

                MessageBox.Show("请转到图片库里查看, 分享或做你想做的任何操作.");
            }
        }

        public void UpdateUi()
        {
            // For a saved, unpinned, non-blank code: Pin, Delete, New and the hub save are on and
            // Save is off; for a blank unsaved code every button is off.
            Messenger.Default.Send(new MainPage.ApplicationBarStatus
                {
                    Pin = (CanPin() && !IsBlank),
                    Save = (!Saved && !IsBlank),
                    Delete = Saved,
                    New = !IsBlank,
                    SaveToHub = !IsBlank
                });
        }
    }
}
