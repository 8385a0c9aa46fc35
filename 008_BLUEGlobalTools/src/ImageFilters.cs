using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace BLUE.Global.Tools
{
    /// <summary>
    /// Represents a collection of static methods for <see cref="ImageFilters"/>.
    /// </summary>
    public static class ImageFilters
    {

        /// <summary>
        /// Inverts the colors of the image.
        /// </summary>
        /// <param name="iBitmap">The existing source map.</param>
        public static void Invert(Bitmap iBitmap)
        {
            LockBitmap lck = new LockBitmap(iBitmap);
            // The buffer is three bytes per pixel, so every byte is a color channel and all of
            // them can be inverted alike.
            byte[] rgbValues = lck.Lock(PixelFormat.Format24bppRgb);
            for (int i = 0; i < rgbValues.Length; i++)
                rgbValues[i] = (byte)(255 - rgbValues[i]);
            lck.Unlock();
        }

        /// <summary>
        /// Transforms the image in to grayscale.
        /// </summary>
        /// <param name="iBitmap">The existing source map.</param>
        public static void Grayscale(Bitmap iBitmap)
        {
            LockBitmap lck = new LockBitmap(iBitmap);
            byte[] rgbValues = lck.Lock(PixelFormat.Format24bppRgb);
            byte red;
            byte green;
            byte blue;

            // Each step of three bytes covers one pixel in 24bpp order: blue, then green, then
            // red.
            for (int i = 0; i < rgbValues.Length; i += 3)
            {
                blue = rgbValues[i];
                green = rgbValues[i + 1];
                red = rgbValues[i + 2];

                // This is a weighted luma whose weights sum to 1, so the result stays within 0 to
                // 255. For example, pure red 255 gives 76.
                byte gray = (byte)(.299 * red + .587 * green + .114 * blue);

                rgbValues[i] = gray;
                rgbValues[i + 1] = gray;
                rgbValues[i + 2] = gray;
            }
            lck.Unlock();
        }

        /// <summary>
        /// Transforms the brightness of the specified image.
        /// </summary>
        /// <param name="iBitmap">The map to edit.</param>
        /// <param name="iValue">The threshold through which to modify the image brightness. (-255 - 255)</param>
        public static void Brightness(Bitmap iBitmap, int iValue)
        {
            // This is limited to ±255 because a larger shift would clamp every channel to 0 or 255
            // anyway.
            if (Math.Abs(iValue) > 255)
                throw new ArgumentException("Must be between -255 and 255", "iValue");

            LockBitmap lck = new LockBitmap(iBitmap);
            byte[] rgbValues = lck.Lock(PixelFormat.Format24bppRgb);

            // The new value is computed in int so that it can go past the byte range before it is
            // clamped.
            for(int i = 0; i < rgbValues.Length; i ++)
            {
                int val = rgbValues[i] + iValue;

                if (val < 0)
                    val = 0;
                if (val > 255)
                    val = 255;
                rgbValues[i] = (byte)val;
            }

            lck.Unlock();
        }

        /// <summary>
        /// Modifies the contrast of an existing image.
        /// </summary>
        /// <param name="iBitmap">The bitmap source.</param>
        /// <param name="iValue">The contrast value, between -100 and 100.</param>
        public static void Contrast(Bitmap iBitmap, double iValue)
        {
            if (iValue < -100 || iValue > 100)
                throw new ArgumentException("Must be between -100 and 100", "iValue");

            LockBitmap lck = new LockBitmap(iBitmap);
            byte[] rgbValues = lck.Lock(PixelFormat.Format24bppRgb);

            double tmp = 0;
            // The factor is squared, so -100 gives 0 (flat gray) and 100 gives 4. For example, 50
            // gives 1.5² = 2.25.
            double factor = (100.0 + iValue) / 100.0;
            factor *= factor;

            for(int i = 0; i < rgbValues.Length; i ++)
            {
                // Each channel is scaled around mid-gray 0.5 in the 0 to 1 range and then clamped
                // back to the byte range.
                tmp = rgbValues[i];
                tmp /= 255;
                tmp -= 0.5;
                tmp *= factor;
                tmp += 0.5;
                tmp *= 255;
                if (tmp < 0)
                    tmp = 0;
                if (tmp > 255)
                    tmp = 255;
                rgbValues[i] = (byte)tmp;
            }

            lck.Unlock();
        }

        /// <summary>
        /// Correctly modifies the gamma values within a bitmap.
        /// </summary>
        /// <param name="iBitmap">The bitmap source.</param>
        /// <param name="iRed">The amount of red gamma.</param>
        /// <param name="iGreen">The amount of green gamma.</param>
        /// <param name="iBlue">The amount of blue gamma.</param>
        public static void Gamma(Bitmap iBitmap, double iRed, double iGreen, double iBlue)
        {
            if (iRed < 0.2 || iRed > 5)
                throw new ArgumentException("Must be between 0.2 and 5", "iRed");
            if(iGreen < 0.2 || iGreen > 5)
                throw new ArgumentException("Must be between 0.2 and 5", "iGreen");
            if (iBlue < 0.2 || iBlue > 5)
                throw new ArgumentException("Must be between 0.2 and 5", "iBlue");

            // These are lookup tables built once per channel, so the per-pixel loop only indexes
            // into them instead of calling Pow.
            byte[] redGamma = new byte[256];
            byte[] greenGamma = new byte[256];
            byte[] blueGamma = new byte[256];

            for(int i = 0; i < 256; ++i)
            {
                // The mapping is out = 255·(in/255)^(1/gamma). The +0.5 added before Round pushes
                // the result up, so Min caps it at 255. For example, with gamma 1, input 255 gives
                // 255.5, which rounds to 256 and is then capped.
                redGamma[i] = (byte)Math.Min(255, (int)Math.Round((255.0 * Math.Pow(i / 255.0, 1.0 / iRed)) + 0.5));
                greenGamma[i] = (byte)Math.Min(255, (int)Math.Round((255.0 * Math.Pow(i / 255.0, 1.0 / iGreen)) + 0.5));
                blueGamma[i] = (byte)Math.Min(255, (int)Math.Round((255.0 * Math.Pow(i / 255.0, 1.0 / iBlue)) + 0.5));
            }

            LockBitmap lck = new LockBitmap(iBitmap);
            byte[] rgbValues = lck.Lock(PixelFormat.Format24bppRgb);

            // The bytes are in blue, green, red order, so index i takes the blue table and i + 2
            // takes the red table.
            for(int i = 0; i < rgbValues.Length; i += 3)
            {
                rgbValues[i] = blueGamma[rgbValues[i]];
                rgbValues[i + 1] = greenGamma[rgbValues[i + 1]];
                rgbValues[i + 2] = redGamma[rgbValues[i + 2]];
            }

            lck.Unlock();
        }
    }
}
