using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace BLUE.Global.Tools
{
    /// <summary>
    /// Gives a bitmap's pixels as one byte array to change in place: Lock copies them out in the
    /// pixel format asked for, row after row with no padding between rows, and Unlock writes the
    /// array back into the bitmap.
    /// </summary>
    public class LockBitmap
    {
        private readonly Bitmap _source;
        private BitmapData _data;
        private byte[] _pixels;
        private int _rowLength;

        public LockBitmap(Bitmap iSource)
        {
            _source = iSource;
        }

        public byte[] Lock(PixelFormat iPixelFormat)
        {
            _data = _source.LockBits(new Rectangle(0, 0, _source.Width, _source.Height), ImageLockMode.ReadWrite, iPixelFormat);
            _rowLength = _source.Width * Image.GetPixelFormatSize(iPixelFormat) / 8;
            _pixels = new byte[_rowLength * _source.Height];
            for (int y = 0; y < _source.Height; y++)
            {
                Marshal.Copy(_data.Scan0 + y * _data.Stride, _pixels, y * _rowLength, _rowLength);
            }
            return _pixels;
        }

        public void Unlock()
        {
            for (int y = 0; y < _source.Height; y++)
            {
                Marshal.Copy(_pixels, y * _rowLength, _data.Scan0 + y * _data.Stride, _rowLength);
            }
            _source.UnlockBits(_data);
            _data = null;
        }
    }
}
