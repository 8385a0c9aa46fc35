using System;
using System.Drawing;
using static System.Math;

namespace BLUE.Global.Tools
{
    /// <summary>
    /// A computed color in the HSL color space.
    /// </summary>
    public class HSL
    {

        private double _h;
        private double _s;
        private double _l;

        /// <summary>
        /// The hue of the color in the HSL color space.
        /// </summary>
        public double H
        {
            get => _h;
            set => _h = Utils.Clamp(value, 0, 1);
        }

        /// <summary>
        /// The saturation of the color in the HSL color space.
        /// </summary>
        public double S
        {
            get => _s;
            set => _s = Utils.Clamp(value, 0, 1);
        }

        /// <summary>
        /// The luminosity of the color in the HSL color space.
        /// </summary>
        public double L
        {
            get => _l;
            set => _l = Utils.Clamp(value, 0, 1);
        }

        /// <summary>
        /// Constructs an HSL instance with the specified values.
        /// </summary>
        /// <param name="h">The hue value, between 0 and 1.</param>
        /// <param name="s">The saturation value, between 0 and 1.</param>
        /// <param name="l">The luminosity value, between 0 and 1.</param>
        public HSL(double h, double s, double l)
        {
            H = h;
            S = s;
            L = l;
        }

        /// <summary>
        /// Constructs an HSL instance with the specified app color.
        /// </summary>
        /// <param name="color">The app color to convert into the HSL color space.</param>
        public HSL(Color color)
        {
            // Color.GetHue returns degrees from 0 to 360, so dividing by 360 maps hue into the 0
            // to 1 range that the setter clamps to. For example, 180 degrees becomes 0.5.
            H = color.GetHue() / (double)360;
            S = color.GetSaturation();
            L = color.GetBrightness();
        }

        /// <summary>
        /// Converts this instance into an app color.
        /// </summary>
        /// <returns>A new Color instance.</returns>
        public Color ToRGB()
        {
            double r, g, b;
            // With zero lightness every channel is black, whatever the hue and saturation.
            if (L == 0)
            {
                double gray = 0;
                b = gray;
                g = gray;
                r = gray;
            }
            else if (S == 0)
            {
                double gray = L;
                b = gray;
                g = gray;
                r = gray;
            }
            else
            {
                double c3, m2;

                // m2 is the upper channel bound and c3 the lower, mirrored around L. For example,
                // L = 0.25 and S = 1 give m2 = 0.5 and c3 = 0.
                m2 = (L <= 0.5 ? L * (1 + S) : L + S - (L * S));

                c3 = 2 * L - m2;

                // Red, green and blue sample the hue a third of a turn apart: red sits one third
                // ahead and blue one third behind.
                double[] c = { H + (double)1 / 3, H, H - (double)1 / 3 };
                double[] clr = { 0, 0, 0 };

                for (int i = 0; i < 3; i++)
                {
                    // A single wrap is enough because H stays within 0 to 1, so each offset stays
                    // within -1/3 to 4/3.
                    if (c[i] < 0)
                    {
                        c[i]++;
                    }

                    if (c[i] > 1)
                    {
                        c[i]--;
                    }

                    // This is the piecewise hue ramp. Within the first sixth the value rises from
                    // c3 to m2, it holds at m2 until one half, falls back to c3 by two thirds, and
                    // stays at c3 after that.
                    if (6 * c[i] < 1)
                    {
                        clr[i] = (c3 + (m2 - c3) * c[i] * 6);
                    }
                    else if (2 * c[i] < 1)
                    {
                        clr[i] = m2;
                    }
                    else if (3 * c[i] < 2)
                    {
                        clr[i] = (c3 + (m2 - c3) * ((double)2 / 3 - c[i]) * 6);
                    }
                    else
                    {
                        clr[i] = c3;
                    }
                }

                r = clr[0];
                g = clr[1];
                b = clr[2];
            }
            // Truncation rather than rounding means a channel of 0.999 gives 254, not 255.
            return Color.FromArgb((int)(r * 255), (int)(g * 255), (int)(b * 255));
        }

        /// <summary>
        /// Converts the specified app color into an HSL instance.
        /// </summary>
        /// <param name="color">The color to convert.</param>
        /// <returns>A new HSL instance.</returns>
        public static HSL FromRGB(Color color)
        {
            return new HSL(color.GetHue() / (double)360, color.GetSaturation(), color.GetBrightness());
        }

        /// <summary>
        /// Converts three specified RGB values into a new HSL instance.
        /// </summary>
        /// <param name="red">The red color channel of the source color value.</param>
        /// <param name="green">The green color channel of the source color value.</param>
        /// <param name="blue">The blue color channel of the source color value.</param>
        /// <returns></returns>
        public static HSL FromRGB(int red, int green, int blue)
        {
            return FromRGB(Color.FromArgb(red, green, blue));
        }

        /// <summary>
        /// Sets the brightness of the source color to the specified value.
        /// </summary>
        /// <param name="c"></param>
        /// <param name="brightness"></param>
        /// <returns></returns>
        public static Color SetBrightness(Color c, double brightness)
        {
            var hsl = HSL.FromRGB(c);
            hsl.L = brightness;
            return hsl.ToRGB();
        }

        /// <summary>
        /// Multiplies the brightness of the specified color by the specified scale.
        /// </summary>
        /// <param name="c"></param>
        /// <param name="brightness"></param>
        /// <returns></returns>
        public static Color ModifyBrightness(Color c, double brightness)
        {
            var hsl = HSL.FromRGB(c);
            hsl.L *= brightness;
            return hsl.ToRGB();
        }

        /// <summary>
        /// Sets the saturation of the specified color to the specified value.
        /// </summary>
        /// <param name="c"></param>
        /// <param name="saturation"></param>
        /// <returns></returns>
        public static Color SetSaturation(Color c, double saturation)
        {
            var hsl = HSL.FromRGB(c);
            hsl.S = saturation;
            return hsl.ToRGB();
        }

        /// <summary>
        /// Multiplies the saturation of the specified color by the specified scale.
        /// </summary>
        /// <param name="c"></param>
        /// <param name="saturation"></param>
        /// <returns></returns>
        public static Color ModifySaturation(Color c, double saturation)
        {
            var hsl = HSL.FromRGB(c);
            hsl.S *= saturation;
            return hsl.ToRGB();
        }

        /// <summary>
        /// Sets the hue of the specified color to the specified value.
        /// </summary>
        /// <param name="c"></param>
        /// <param name="hue"></param>
        /// <returns></returns>
        public static Color SetHue(Color c, double hue)
        {
            var hsl = HSL.FromRGB(c);
            hsl.H = hue;
            return hsl.ToRGB();
        }

        /// <summary>
        /// Multiplies the hue of the specified color by the specified scale.
        /// </summary>
        /// <param name="c"></param>
        /// <param name="hue"></param>
        /// <returns></returns>
        public static Color ModifyHue(Color c, double hue)
        {
            // The hue is clamped to 0 to 1, so scaling it past that range pins it at red instead
            // of wrapping around the color wheel.
            var hsl = HSL.FromRGB(c);
            hsl.H *= hue;
            return hsl.ToRGB();
        }
    }
}
