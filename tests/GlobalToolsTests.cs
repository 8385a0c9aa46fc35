/*
 * Exercises the language mapping, colour, image filter, INI file and error-tracking helpers. Each
 * test calls them with fixed input and asserts exact outputs. In the colour and image tests the
 * expected channel values drop fractions, as the worked numbers below show.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using BLUE.Global.Abstract;
using BLUE.Global.Tools;
using Xunit;

namespace Enterprise.Tests
{
    public class GlobalToolsTests
    {
        [Fact]
        public void LanguageHelperGivesTheCulturePrefixAndInterfaceLanguageOfASpeechLanguage()
        {
            // PT_BR maps to the forced Brazilian Portuguese interface language, the full "pt-BR"
            // prefix and culture, and the bare "pt" for weather.
            Assert.Equal(CPLang.FORCE_PT_BR, LanguageHelper.GetTelnoNorLang(GoogleLanguage.PT_BR));
            Assert.Equal("pt-BR", LanguageHelper.GetLangPrefix(GoogleLanguage.PT_BR));
            Assert.Equal("pt", LanguageHelper.GetWeatherPrefix(GoogleLanguage.PT_BR));
            Assert.Equal("pt-BR", LanguageHelper.GetCultureInfo(GoogleLanguage.PT_BR).Name);

            // The value cast from 9999 is expected to fall back to FORCE_EN_US and the "en"
            // weather prefix.
            Assert.Equal(CPLang.FORCE_EN_US, LanguageHelper.GetTelnoNorLang((GoogleLanguage)9999));
            Assert.Equal("en", LanguageHelper.GetWeatherPrefix((GoogleLanguage)9999));
        }

        [Fact]
        public void HslConvertsAColourBothWaysAndChangesItsBrightness()
        {
            // Pure red is hue 0, full saturation and lightness 0.5, and it must convert back to
            // (255, 0, 0).
            var hsl = new HSL(Color.Red);

            Assert.Equal(0, hsl.H);
            Assert.Equal(1, hsl.S);
            Assert.Equal(0.5, hsl.L);
            Assert.Equal(Color.FromArgb(255, 0, 0), hsl.ToRGB());
            // Lightness 0.25 on red gives a red channel of 255 × 0.5 = 127.5, which is expected as
            // 127.
            Assert.Equal(Color.FromArgb(127, 0, 0), HSL.SetBrightness(Color.Red, 0.25));
            // White at lightness 1 is expected to become the grey at lightness 0.5, which is 127
            // in each channel.
            Assert.Equal(Color.FromArgb(127, 127, 127), HSL.ModifyBrightness(Color.White, 0.5));
        }

        [Fact]
        public void ImageFiltersInvertAndGreyEveryPixel()
        {
            // A 3×2 bitmap with a pure red top row and a (10, 20, 30) bottom row, so each filter
            // is checked on two kinds of pixel.
            using (var bitmap = new Bitmap(3, 2))
            {
                for (int x = 0; x < 3; x++)
                {
                    bitmap.SetPixel(x, 0, Color.FromArgb(255, 0, 0));
                    bitmap.SetPixel(x, 1, Color.FromArgb(10, 20, 30));
                }

                // Inversion subtracts each channel from 255: (255, 0, 0) becomes (0, 255, 255) and
                // (10, 20, 30) becomes (245, 235, 225).
                ImageFilters.Invert(bitmap);
                Assert.Equal(Color.FromArgb(0, 255, 255).ToArgb(), bitmap.GetPixel(2, 0).ToArgb());
                Assert.Equal(Color.FromArgb(245, 235, 225).ToArgb(), bitmap.GetPixel(2, 1).ToArgb());

                // Grayscale runs on the already inverted pixels and must put one value in all
                // three channels. ToArgb compares the packed values, alpha included.
                ImageFilters.Grayscale(bitmap);
                Assert.Equal(Color.FromArgb(178, 178, 178).ToArgb(), bitmap.GetPixel(0, 0).ToArgb());
                Assert.Equal(Color.FromArgb(236, 236, 236).ToArgb(), bitmap.GetPixel(2, 1).ToArgb());
            }
        }

        [Fact]
        public void IniFileReadsBackWhatItWrote()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");
            // A Guid-named file keeps each run separate, and writing Device again replaces "Twain
            // 2".
            IniFile.WriteValue(path, "Scanner", "Device", "Twain 2");
            IniFile.WriteValue(path, "Scanner", "Dpi", 300);
            IniFile.WriteValue(path, "Scanner", "Device", "Twain 3");

            Assert.Equal("Twain 3", IniFile.ReadValue(path, "Scanner", "Device", "none"));
            // Dpi was written as an int and is read back through the nullable-int overload.
            Assert.Equal(300, IniFile.ReadValue(path, "Scanner", "Dpi", (int?)null));
            // A missing section returns the given default for a string read.
            Assert.Equal("none", IniFile.ReadValue(path, "Printer", "Device", "none"));
            // For an int read with a null default, a missing key is expected to throw a plain
            // Exception, the exact type that Assert.Throws requires.
            Assert.Throws<Exception>(() => IniFile.ReadValue(path, "Printer", "Dpi", (int?)null));
        }

        [Fact]
        public void ErrorTrackerCountsTheControlsThatHoldErrors()
        {
            using (var provider = new ErrorProvider())
            using (var name = new TextBox())
            using (var phone = new TextBox())
            {
                // The tracker wraps the provider and counts the controls that currently hold an
                // error.
                var tracker = new ErrorTracker(provider);
                tracker.SetError(name, "Required");
                // A second message on the same control does not add to the count, so the total is
                // 2.
                tracker.SetError(name, "Too short");
                tracker.SetError(phone, "Not a number");
                Assert.Equal(2, tracker.Count);

                // An empty message clears the control's error and drops it from the tracker.
                tracker.SetError(name, "");
                Assert.Equal(1, tracker.Count);
                Assert.False(tracker.Contains(name));
                Assert.True(tracker.Contains(phone));
            }
        }
    }
}
