using System;
using System.IO.IsolatedStorage;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Shell;

namespace QRCoder.ViewModel
{
    public static class SecondaryTileHelper
    {
        /// <summary>
        /// The tile shows the code's QR image, saved as a JPEG under Shared/ShellContent, with
        /// ShortTileText as its title and LongTileText on its back.
        /// </summary>
        public static StandardTileData PrepareModelTile(QrViewModel model)
        {
            var image = (WriteableBitmap)model.Image;
            var path = "Shared/ShellContent/" + Guid.NewGuid().ToString() + ".jpg";
            using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                iso.CreateDirectory("Shared/ShellContent");
                using (var stream = iso.CreateFile(path))
                {
                    image.SaveJpeg(stream, image.PixelWidth, image.PixelHeight, 0, 100);
                }
            }
            return new StandardTileData
            {
                Title = model.ShortTileText,
                BackContent = model.LongTileText,
                BackgroundImage = new Uri("isostore:/" + path, UriKind.Absolute)
            };
        }
    }
}
