/*
 * Static helpers that build QR payload text and render it to a bitmap with the ZXing QR writer.
 * GenerateMECARD joins the non-empty name, phone and email fields into a MECARD string.
 * GenerateBitmap encodes text into a fixed 173-pixel square image and returns null for empty text,
 * so bound images show nothing.
 */
using System.Text;
using QRCoder.Model;
using QRCoder.ViewModel;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Xna.Framework.Media;
using System.Windows;

namespace QRCoder.ViewModel
{
    public class QrGenerator
    {
        public static string GenerateMECARD(string displayName, string phoneNumber, string email)
        {
            var sb = new StringBuilder("MECARD:");
            if (!string.IsNullOrEmpty(displayName))
            {
                sb.Append("N:")
                    .Append(displayName)
                    .Append(";");
            }
            if (!string.IsNullOrEmpty(phoneNumber))
            {
                sb
                    .Append("TEL:")
                    .Append(phoneNumber)
                    .Append(";");
            }
            if (!string.IsNullOrEmpty(email))
            {
                sb
                    .Append("EMAIL:")
                    .Append(email)
                    .Append(";");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Same result as GenerateBitmap, typed as ImageSource for binding; null for null or empty
        /// text.
        /// </summary>
        public static ImageSource Generate(string text)
        {
            return GenerateBitmap(text);
        }

        public static WriteableBitmap GenerateBitmap(string text)
        {
            var writer = new com.google.zxing.qrcode.QRCodeWriter();

            const int size = 173;
            if (!string.IsNullOrEmpty(text))
            {
                // The requested width and height give the module grid its pixel size; the loops
                // below still walk the matrix's own dimensions.
                var matrix = writer.encode(text, com.google.zxing.BarcodeFormat.QR_CODE, size, size, null);

                var bitmap = new WriteableBitmap(size, size);
                for (var y = 0; y < matrix.Height; y++)
                {
                    for (var x = 0; x < matrix.Width; x++)
                    {
                        // Cells reading -1 are painted white and every other value black, one
                        // pixel per cell.
                        if (matrix.get_Renamed(x, y) == -1)
                        {
                            bitmap.SetPixel(x, y, Colors.White);
                        }
                        else
                        {
                            bitmap.SetPixel(x, y, Colors.Black);
                        }
                    }
                }
                return bitmap;
            }
            else
            {
                return null;
            }
        }
    }
}
