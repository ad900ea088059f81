using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using PhoneStandIn;
using QRCoder;
using Xunit;

namespace Tests
{
    /// <summary>
    /// What the QR app does, through MainPage as the phone opens it; the test plays the person.
    /// </summary>
    public class QrAppTests : PhoneTest
    {
        private MainPage page;
        private string message;

        public QrAppTests()
        {
            page = ViewTests.Start();
            // Every message box is recorded and answered Cancel, so confirmations are declined
            // unless a test sets its own host.
            MessageBox.Host = (text, caption, button) =>
            {
                message = text;
                return MessageBoxResult.Cancel;
            };
        }

        private UIElement Show(int pivotIndex)
        {
            var pivot = ViewTests.Find<Pivot>(page);
            pivot.SelectedIndex = pivotIndex;
            return (UIElement)pivot.Items[pivotIndex];
        }

        private ApplicationBarMenuItem Bar(string text)
        {
            // Buttons and menu items are searched together. Each text must appear exactly once
            // across both.
            return page.ApplicationBar.Buttons.Cast<ApplicationBarMenuItem>().Concat(page.ApplicationBar.MenuItems.Cast<ApplicationBarMenuItem>()).Single(b => b.Text == text);
        }

        private string Code(UIElement pivotItem)
        {
            var bitmap = (WriteableBitmap)ViewTests.Find<Image>(pivotItem).Source;
            // A null Source means the page has no code yet.
            return bitmap == null ? null : QrCodeTests.Decode(bitmap);
        }

        private string[] Enabled()
        {
            // These five are checked in a fixed order; "清除历史" is left out.
            return new[] { "固定", "保存", "删除", "新建", "保存到图片库" }.Where(t => Bar(t).IsEnabled).ToArray();
        }

        private string[][] History()
        {
            // This switches to the history pivot, which changes the page the bar acts on.
            Show(0);
            return page.MainListBox.VisualChildren().Select(row => ViewTests.Descendants(row).OfType<TextBlock>().Select(t => t.Text).ToArray()).ToArray();
        }

        private void SaveText(string text)
        {
            ViewTests.Find<TextBox>(Show(1)).Type(text);
            Bar("保存").Tap();
        }

        /// <summary>
        /// whileClosed runs between closing and starting again, so it can change stored files.
        /// Statics and listeners are reset as a new process would have them.
        /// </summary>
        private void Restart(Action whileClosed = null)
        {
            PhoneApplicationService.Current.Close();
            whileClosed?.Invoke();
            typeof(App).GetField("viewModel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            GalaSoft.MvvmLight.Messaging.Messenger.Reset();
            page = ViewTests.Start();
        }

        [Fact]
        public void WebAddressDropsHttpAndEncodesItBack()
        {
            var urlPage = Show(2);

            page.Url.Type("http://example.org/a");

            Assert.Equal("example.org/a", page.Url.Text);
            Assert.Equal("http://example.org/a", Code(urlPage));

            page.Url.Type("https://example.org/b");
            Assert.Equal("https://example.org/b", Code(urlPage));
        }

        [Theory]
        [InlineData(3, "MECARD:N:Ann Lee;TEL:555-1234;", "Phone")]
        [InlineData(4, "MECARD:N:Ann Lee;EMAIL:555-1234;", "Email")]
        public void ChosenContactMakesAMecardPinnedAndSavedUnderItsKind(int pivotIndex, string mecard, string kind)
        {
            var contactPage = Show(pivotIndex);
            var chooser = ViewTests.Find<Button>(contactPage);
            chooser.Tap();

            Device.PendingChooser.Answer("Ann Lee", "555-1234");
            Bar("固定").Tap();
            Bar("保存到图片库").Tap();

            Assert.Equal(mecard, Code(contactPage));
            Assert.Equal(Visibility.Collapsed, chooser.Visibility);
            Assert.Equal("Ann Lee", ViewTests.Find<TextBlock>(contactPage).Text);
            var tile = Assert.Single(ShellTile.ActiveTiles);
            Assert.Equal(kind, tile.Data.Title);
            Assert.Equal("Ann Lee", tile.Data.BackContent);
            Assert.True(File.Exists(Path.Combine(DataDirectory, "Pictures", kind + ".jpg")));
        }

        [Fact]
        public void CancelledChooserChangesNothing()
        {
            var contactPage = Show(3);
            ViewTests.Find<Button>(contactPage).Tap();

            Device.PendingChooser.Cancel();

            Assert.Null(Code(contactPage));
            Assert.Equal(Visibility.Visible, ViewTests.Find<Button>(contactPage).Visibility);
            Assert.Empty(Enabled());
        }

        [Fact]
        public void SavedCodeIsListedAndReopensOnItsPage()
        {
            page.Url.Type("example.org");
            Show(2);
            Bar("保存").Tap();
            SaveText("some text");

            // The date column uses the current culture's short date format.
            Assert.Equal(new[] { new[] { "网站网址   ", "example.org", string.Format("{0:d}", DateTime.Now) }, new[] { "Text", "some text", string.Format("{0:d}", DateTime.Now) } }, History());
            Assert.Equal(new[] { "images\\085-Connect.png", "images\\308-abc.png" }, App.ViewModel.QrCodes.Select(c => c.Icon));

            // Selecting a saved row opens its own pivot page with its text.
            page.MainListBox.SelectedIndex = 0;

            Assert.Equal(2, ViewTests.Find<Pivot>(page).SelectedIndex);
            Assert.Equal("example.org", page.Url.Text);
            Assert.Equal(new[] { "固定", "删除", "新建", "保存到图片库" }, Enabled());
        }

        [Fact]
        public void DeleteRemovesTheCodeAndItsTileAndStartsANewOne()
        {
            SaveText("to delete");
            Bar("固定").Tap();

            Bar("删除").Tap();

            Assert.Empty(ShellTile.ActiveTiles);
            Assert.Empty(History());
            Assert.Equal(string.Empty, ViewTests.Find<TextBox>(Show(1)).Text);
        }

        [Fact]
        public void NewStartsAFreshCodeOfTheSameKind()
        {
            SaveText("first");

            Bar("新建").Tap();
            ViewTests.Find<TextBox>(Show(1)).Type("second");
            Bar("保存").Tap();

            Assert.Equal(new[] { "first", "second" }, History().Select(row => row[1]));
        }

        [Fact]
        public void PinnedTileOpensItsCode()
        {
            ViewTests.Find<TextBox>(Show(1)).Type("pinned");
            Bar("固定").Tap();
            var tile = Assert.Single(ShellTile.ActiveTiles);
            Assert.Equal("Text", tile.Data.Title);
            Assert.Equal("pinned", tile.Data.BackContent);
            Assert.StartsWith("isostore:/Shared/ShellContent/", tile.Data.BackgroundImage.OriginalString);
            Assert.Equal(new[] { "删除", "新建", "保存到图片库" }, Enabled());
            // The app is closed and then started from the tile's navigation URI, the way tapping
            // the tile would.
            PhoneApplicationService.Current.Close();

            page = ViewTests.Start(tile.NavigationUri.OriginalString);

            Assert.Equal(1, ViewTests.Find<Pivot>(page).SelectedIndex);
            Assert.Equal("pinned", Code(Show(1)));
        }

        [Fact]
        public void SaveToPicturesWritesAJpegAndABlankCodeGetsAMessage()
        {
            var textPage = Show(1);
            // A blank page leaves this item disabled, so it is forced on to reach the message.
            Bar("保存到图片库").IsEnabled = true;
            Bar("保存到图片库").Tap();
            Assert.Equal("请在保存到图片库之前先创建一个二维码.", message);
            // A blank code must not create the Pictures folder.
            Assert.False(Directory.Exists(Path.Combine(DataDirectory, "Pictures")));

            ViewTests.Find<TextBox>(textPage).Type("picture");
            Bar("保存到图片库").Tap();

            var jpeg = File.ReadAllBytes(Path.Combine(DataDirectory, "Pictures", "Text.jpg"));
            // Every JPEG starts with the bytes FF D8.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, jpeg.Take(2));
            Assert.Equal("请转到图片库里查看, 分享或做你想做的任何操作.", message);
        }

        [Fact]
        public void ClearHistoryAsksFirst()
        {
            SaveText("kept");

            // The constructor's host answers Cancel, so this first tap must leave the history
            // alone.
            Bar("清除历史").Tap();
            Assert.Single(History());

            MessageBox.Host = (text, caption, button) => MessageBoxResult.OK;
            Bar("清除历史").Tap();
            Assert.Empty(History());
        }

        [Fact]
        public void HistoryOutlivesARestart()
        {
            SaveText("lasting");

            Restart();

            Assert.Equal("lasting", History().Single()[1]);

            Restart(() =>
            {
                using (var iso = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication())
                using (var file = iso.OpenFile("QRCodes.xml", FileMode.Open))
                {
                    // Cutting the file in half leaves an XML file that can't be read. History must
                    // then come up empty instead of failing.
                    file.SetLength(file.Length / 2);
                }
            });
            Assert.Empty(History());
        }

        [Fact]
        public void AppBarFollowsThePageState()
        {
            Assert.Empty(Enabled());
            var textPage = Show(1);
            Assert.Empty(Enabled());

            ViewTests.Find<TextBox>(textPage).Type("state");
            Assert.Equal(new[] { "固定", "保存", "新建", "保存到图片库" }, Enabled());
            Bar("保存").Tap();
            Assert.Equal(new[] { "固定", "删除", "新建", "保存到图片库" }, Enabled());
            Show(0);
            Assert.Empty(Enabled());
        }

        [Fact]
        public void ReopenedCodeIsTheOnlyOneTheBarActsOn()
        {
            SaveText("reopened");
            Restart();

            // After a restart the reopened code is the one pinned, and pinning must not add a
            // second history entry.
            page.MainListBox.SelectedIndex = 0;
            Bar("固定").Tap();

            Assert.Single(ShellTile.ActiveTiles);
            Assert.Single(History());
        }
    }
}
