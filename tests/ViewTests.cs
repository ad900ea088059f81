/*
 * Runs the app's pages and the banner control without a device. Start builds an App and navigates
 * its root frame to a page, while Find and Descendants search the visual tree below an element.
 * The tests check that saved codes appear in the main list, that typing on the text page draws a
 * readable code, and that the banner's close button removes its ad.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight.Messaging;
using MelteRa;
using Microsoft.Phone.Controls;
using QRCoder;
using Xunit;

namespace Tests
{
    public class ViewTests : PhoneTest
    {
        internal static MainPage Start(string uri = "/MainPage.xaml")
        {
            var app = new App();
            // The cast below requires the page at this uri to be a MainPage once navigation
            // returns.
            app.RootFrame.Navigate(new Uri(uri, UriKind.Relative));
            return (MainPage)app.RootFrame.Content;
        }

        internal static T Find<T>(UIElement root, Func<T, bool> match = null) where T : UIElement
        {
            // First throws when no element matches, which fails the test.
            return Descendants(root).OfType<T>().First(e => match == null || match(e));
        }

        internal static System.Collections.Generic.IEnumerable<UIElement> Descendants(UIElement root)
        {
            // Depth-first, with each element listed before its children and the root itself
            // included.
            return new[] { root }.Concat(root.VisualChildren().SelectMany(Descendants));
        }

        [Fact]
        public void MainPageListsTheSavedCodes()
        {
            var vm = new QRCoder.ViewModel.MainViewModel();
            vm.SelectedPivotIndex = 2;
            vm.Url.Text = "example.org";
            Messenger.Default.Send(MainPage.ApplicationBarButtons.Save);
            // The code is saved before Start, so the row shown must come from stored data.
            vm.SaveData();

            var page = Start();

            Assert.Same(App.ViewModel, page.DataContext);
            var row = Assert.Single(page.MainListBox.VisualChildren());
            var texts = Descendants(row).OfType<TextBlock>().Select(t => t.Text).ToList();
            // The row holds the headline with its trailing spaces, the URL and the save date in
            // short date format, which matches only while saving and checking fall on the same
            // day.
            Assert.Equal(new[] { "网站网址   ", "example.org", string.Format("{0:d}", DateTime.Now) }, texts);
            // The list thumbnail is expected at 62 pixels wide, against 173 for the full code.
            Assert.Equal(62, ((BitmapSource)Find<Image>(row).Source).PixelWidth);
        }

        [Fact]
        public void TextTypedOnTheTextPageShowsItsCode()
        {
            var page = Start();
            var pivot = Find<Pivot>(page);
            pivot.SelectedIndex = 1;
            var textPage = (UIElement)pivot.Items[1];

            // Typing alone must update the image, and the bitmap must then decode to the same
            // text.
            Find<TextBox>(textPage).Type("typed text");

            var bitmap = (WriteableBitmap)Find<Image>(textPage).Source;
            Assert.Equal(173, bitmap.PixelWidth);
            Assert.Equal(173, bitmap.PixelHeight);
            Assert.Equal("typed text", QrCodeTests.Decode(bitmap));
        }

        [Fact]
        public void BannerHasItsPartsAndItsCloseButtonWorks()
        {
            var view = new JaltaVelView("x");
            var closed = false;
            view.JaltaVelClosed += (s, e) => closed = true;

            // Each named part must exist right after construction, before the control is loaded.
            Assert.All(new object[] { view.LayoutRoot, view.X_AdsContainer, view.X_CloseBtnPop, view.X_CloseBtn, view.X_ExplorerPop, view.X_InAppExplorer }, Assert.NotNull);
            view.X_AdsContainer.Children.Add(new Grid());
            // A tap on the close button raises JaltaVelClosed, empties the container and collapses
            // the button itself.
            view.X_CloseBtn.Tap();

            Assert.True(closed);
            Assert.Empty(view.X_AdsContainer.Children);
            Assert.Equal(Visibility.Collapsed, view.X_CloseBtn.Visibility);
        }
    }
}
