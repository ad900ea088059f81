// Stand-in for the old com.google.zxing port that QrGenerator was written against: only the
// members it calls, with the encoding handed to the ZXing.Net package.
namespace com.google.zxing
{
    public enum BarcodeFormat
    {
        QR_CODE
    }
}

namespace com.google.zxing.common
{
    /// <summary>
    /// The encoded matrix: -1 for a white cell, 0 for a black one.
    /// </summary>
    public sealed class ByteMatrix
    {
        private readonly ZXing.Common.BitMatrix bits;

        internal ByteMatrix(ZXing.Common.BitMatrix bits)
        {
            this.bits = bits;
        }

        public int Width
        {
            get { return bits.Width; }
        }

        public int Height
        {
            get { return bits.Height; }
        }

        public sbyte get_Renamed(int x, int y)
        {
            return bits[x, y] ? (sbyte)0 : (sbyte)-1;
        }
    }
}

namespace com.google.zxing.qrcode
{
    public sealed class QRCodeWriter
    {
        public common.ByteMatrix encode(string contents, BarcodeFormat format, int width, int height, System.Collections.Hashtable hints)
        {
            var writer = new ZXing.QrCode.QRCodeWriter();
            var options = new System.Collections.Generic.Dictionary<ZXing.EncodeHintType, object>
            {
                { ZXing.EncodeHintType.CHARACTER_SET, "UTF-8" }
            };
            return new common.ByteMatrix(writer.encode(contents, ZXing.BarcodeFormat.QR_CODE, width, height, options));
        }
    }
}
