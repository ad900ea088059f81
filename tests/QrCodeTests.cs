/*
 * Checks QrGenerator and the history saved by MainViewModel. A generated bitmap must decode back
 * to its text, a MECARD string must hold only the fields given, and saved codes must load in a new
 * view model. Decode reads bitmaps with the ZXing.Net reader.
 */
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using QRCoder;
using QRCoder.ViewModel;
using Xunit;
using ZXing;
using ZXing.Common;

namespace Tests
{
    public class QrCodeTests : PhoneTest
    {
        internal static string Decode(System.Windows.Media.Imaging.WriteableBitmap bitmap)
        {
            // Only the low byte of each ARGB pixel, its blue channel, is used as gray. For the
            // black and white pixels of a code, this equals their brightness.
            var gray = bitmap.Pixels.Select(p => (byte)(p & 0xff)).ToArray();
            var source = new RGBLuminanceSource(gray, bitmap.PixelWidth, bitmap.PixelHeight, RGBLuminanceSource.BitmapFormat.Gray8);
            return new ZXing.QrCode.QRCodeReader().decode(new BinaryBitmap(new HybridBinarizer(source))).Text;
        }

        [Fact]
        public void GeneratedBitmapReadsBackAsTheText()
        {
            // The text mixes non-ASCII and ASCII characters, so the round trip also checks the
            // UTF-8 encoding. An empty text must give null.
            var bitmap = QrGenerator.GenerateBitmap("二维码 hello");

            Assert.Equal(173, bitmap.PixelWidth);
            Assert.Equal("二维码 hello", Decode(bitmap));
            Assert.Null(QrGenerator.GenerateBitmap(""));
        }

        /// <summary>
        /// A null or empty field is left out together with its label, and with no fields given only
        /// the prefix remains.
        /// </summary>
        [Theory]
        [InlineData("Ann", "555", "a@b.c", "MECARD:N:Ann;TEL:555;EMAIL:a@b.c;")]
        [InlineData("Ann", "555", null, "MECARD:N:Ann;TEL:555;")]
        [InlineData("Ann", null, "a@b.c", "MECARD:N:Ann;EMAIL:a@b.c;")]
        [InlineData(null, "555", "", "MECARD:TEL:555;")]
        [InlineData(null, null, null, "MECARD:")]
        public void MecardHoldsEachGivenField(string name, string phone, string email, string expected)
        {
            Assert.Equal(expected, QrGenerator.GenerateMECARD(name, phone, email));
        }

        [Fact]
        public void SavedHistoryComesBackInANewViewModel()
        {
            var vm = new MainViewModel();
            // Index 1 selects the text page, so the Save message stores a code with the headline
            // Text. SaveData then persists it for the second view model to load.
            vm.SelectedPivotIndex = 1;
            vm.Text.Text = "saved text";
            Messenger.Default.Send(MainPage.ApplicationBarButtons.Save);
            vm.SaveData();

            var codes = new MainViewModel().QrCodes;

            var code = Assert.Single(codes);
            Assert.Equal("saved text", code.Text);
            Assert.Equal("Text", code.Headline);
        }
    }
}
