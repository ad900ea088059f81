// Stand-in for Silverlight's System.Windows.Media and .Media.Imaging as Windows Phone 7 has them:
// images with real pixels, and the phone's SaveJpeg extension, which writes a real JPEG.
using System;
using System.IO;
using StbImageWriteSharp;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }
    }

    public static class Colors
    {
        public static Color White
        {
            get { return Color.FromArgb(255, 255, 255, 255); }
        }

        public static Color Black
        {
            get { return Color.FromArgb(255, 0, 0, 0); }
        }
    }

    public abstract class ImageSource
    {
    }
}

namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource : ImageSource
    {
        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }
    }

    /// <summary>
    /// An image file of the app: its size is read from the PNG header.
    /// </summary>
    public class BitmapImage : BitmapSource
    {
        private Uri uriSource;

        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource
        {
            get
            {
                return uriSource;
            }
            // This stub reads the size as soon as the URI is set. On the phone, PixelWidth and
            // PixelHeight stay 0 until the image has opened, and a missing file raises
            // ImageFailed, which this stub never does.
            set
            {
                uriSource = value;
                var folder = Path.GetDirectoryName(Application.Current?.GetType().Assembly.Location);
                var path = Path.Combine(string.IsNullOrEmpty(folder) ? AppContext.BaseDirectory : folder, value.OriginalString.TrimStart('/', '\\').Replace('\\', '/'));
                if (File.Exists(path))
                {
                    var header = new byte[24];
                    using (var file = File.OpenRead(path))
                    {
                        file.ReadExactly(header);
                    }
                    PixelWidth = (header[16] << 24) | (header[17] << 16) | (header[18] << 8) | header[19];
                    PixelHeight = (header[20] << 24) | (header[21] << 16) | (header[22] << 8) | header[23];
                }
            }
        }
    }

    /// <summary>
    /// Pixels held as ARGB values, row by row.
    /// </summary>
    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            Pixels = new int[pixelWidth * pixelHeight];
        }

        public int[] Pixels { get; }

        public void SetPixel(int x, int y, Color color)
        {
            // This stub stores the colour as given, while Silverlight's Pixels hold premultiplied
            // ARGB, so the two agree only for fully opaque colours.
            Pixels[y * PixelWidth + x] = (color.A << 24) | (color.R << 16) | (color.G << 8) | color.B;
        }
    }

    public static class Extensions
    {
        /// <summary>
        /// Writes the bitmap, scaled to the target size, as a JPEG of the given quality.
        /// </summary>
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            var rgb = new byte[targetWidth * targetHeight * 3];
            for (var y = 0; y < targetHeight; y++)
            {
                for (var x = 0; x < targetWidth; x++)
                {
                    var pixel = bitmap.Pixels[(y * bitmap.PixelHeight / targetHeight) * bitmap.PixelWidth + x * bitmap.PixelWidth / targetWidth];
                    var i = (y * targetWidth + x) * 3;
                    rgb[i] = (byte)(pixel >> 16);
                    rgb[i + 1] = (byte)(pixel >> 8);
                    rgb[i + 2] = (byte)pixel;
                }
            }
            new ImageWriter().WriteJpg(rgb, targetWidth, targetHeight, ColorComponents.RedGreenBlue, targetStream, quality);
        }
    }
}
