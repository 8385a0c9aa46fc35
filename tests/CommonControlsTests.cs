/*
 * Checks a few WinForms controls and one helper in memory, with no database involved: the loading
 * screen, an image button drawn to a bitmap, the events of an image-and-text button, and a connect
 * item built from an appointment and its meeting. Find looks up child controls by name, and Has
 * scans a rendered bitmap for any pixel that passes a colour test. The loading test replaces the
 * global language table before it creates the control, because the labels asserted on show values
 * from that table.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BLUE.Abstract.Generic;
using BLUE.Abstract.Schedule;
using BLUE.Common;
using BLUE.Controls.Briefcase.FolderUI;
using BLUE.Controls.Generic;
using BLUE.Global.Abstract;
using BLUE.Global.Tools;
using Newtonsoft.Json;
using Xunit;

namespace Enterprise.Tests
{
    public class CommonControlsTests
    {
        /// <summary>
        /// Searches the whole child tree by name. Single throws when no control, or more than one,
        /// carries that name, so a renamed or duplicated child fails the test here instead of
        /// giving a wrong text.
        /// </summary>
        private static Control Find(Control iParent, string iName)
        {
            return iParent.Controls.Find(iName, true).Single();
        }

        [Fact]
        public void LoadingShowsTheVersionAndTheMessage()
        {
            // The new table has LangArraySize entries and fills only the two texts the assertions
            // look for, so every other entry stays null. It is assigned before the control is
            // built, because the asserts expect the labels to show these values.
            var texts = new string[LanguageText.LangArraySize];
            texts[456] = "Loading";
            texts[480] = "Version";
            LanguageText.LangText = texts;
            using (var loading = new Loading())
            {
                loading.Show();
                loading.MessageLabel = "Connecting to the server";

                // The version label is expected to be the table text, then a colon and a space,
                // then AppSettings.AppVer.Version.
                Assert.Equal("Version: " + AppSettings.AppVer.Version, Find(loading, "ver_txt").Text);
                Assert.Equal("Loading", Find(loading, "loading_txt").Text);
                Assert.Equal("Connecting to the server", Find(loading, "msgBox_lbl").Text);
                Assert.NotNull(Find(loading, "image_pnl").BackgroundImage);
            }
        }

        /// <summary>
        /// Reads pixels column by column and returns at the first match. The canvases here are at
        /// most 120 by 40, so the worst case is 4800 GetPixel reads per call.
        /// </summary>
        private static bool Has(Bitmap iBitmap, Func<Color, bool> iTest)
        {
            for (int x = 0; x < iBitmap.Width; x++)
                for (int y = 0; y < iBitmap.Height; y++)
                    if (iTest(iBitmap.GetPixel(x, y))) return true;
            return false;
        }

        [Fact]
        public void ImageButtonPaintsTheImageOfItsStateAndItsText()
        {
            // Each 12 by 12 bitmap is filled with one pure colour, so the canvas shows which state
            // image was drawn by hue alone.
            using (var red = new Bitmap(12, 12))
            using (var blue = new Bitmap(12, 12))
            using (var button = new VImageButton { Size = new Size(120, 40), Text = "Save", ForeColor = Color.Black, BackColor = Color.White, CheckOnClick = true })
            using (var canvas = new Bitmap(120, 40))
            {
                using (Graphics g = Graphics.FromImage(red)) g.Clear(Color.Red);
                using (Graphics g = Graphics.FromImage(blue)) g.Clear(Color.Blue);
                button.Image = red;
                button.ImageChecked = blue;
                button.ImageAlign = ContentAlignment.MiddleLeft;

                button.DrawToBitmap(canvas, new Rectangle(Point.Empty, canvas.Size));
                // Strong red shows that the unchecked image was drawn. The second check looks for
                // a dark pixel that is not strongly blue, which is what the black caption text
                // gives on a white background.
                Assert.True(Has(canvas, c => c.R > 200 && c.G < 50 && c.B < 50));
                Assert.True(Has(canvas, c => c.GetBrightness() < 0.3f && c.B < 100));

                // The whole 120 by 40 rectangle is painted again, so no red from the first draw
                // can linger. Blue must appear and red must be gone, which means the checked image
                // replaces the normal one instead of being drawn beside it.
                button.Checked = true;
                button.DrawToBitmap(canvas, new Rectangle(Point.Empty, canvas.Size));
                Assert.True(Has(canvas, c => c.B > 200 && c.R < 50));
                Assert.False(Has(canvas, c => c.R > 200 && c.G < 50 && c.B < 50));
            }
        }

        [Fact]
        public void ImageTextButtonSignalsTextHoverAndClicks()
        {
            var item = new ButtonImageText { Text = "Scans" };
            int textChanges = 0, enters = 0, leaves = 0, clicks = 0;
            item.TextChanged += (s, e) => textChanges++;
            item.MouseEnter += (s, e) => enters++;
            item.MouseLeave += (s, e) => leaves++;
            item.OnMouseUp += (s, e) => clicks++;

            // Writing the text the button already has must not raise TextChanged, so only the
            // change to the new text counts. In the same way, the two equal IsHovered writes of
            // true raise one MouseEnter, and the write of false raises one MouseLeave.
            item.Text = "Scans";
            item.Text = "X-rays";
            item.IsHovered = true;
            item.IsHovered = true;
            item.IsHovered = false;
            // Clicked is expected to raise OnMouseUp exactly once, with no real mouse input.
            item.Clicked();

            Assert.Equal(1, textChanges);
            Assert.Equal(1, enters);
            Assert.Equal(1, leaves);
            Assert.Equal(1, clicks);
        }

        [Fact]
        public void MeetingConnectItemCarriesTheMeetingOfTheAppointment()
        {
            var appointment = new Appointment { OfficeId = 2, ClientId = 42, ProviderId = 7, AppPlacedByUserId = 9 };
            var meeting = new MeetingInformation { MeetingId = 123, JoinUrl = "https://meet.localhost/join/123", Subject = "eConsult" };

            // The result maps OfficeId to OffId, ProviderId to UserId and AppPlacedByUserId to
            // ByUserId. The join URL goes to TempVal, the meeting id as text goes to Val2, and the
            // whole meeting goes to Val.
            ConnectItem item = BLUE.Common.Generic.CreateConnectItem(appointment, meeting);

            Assert.Equal(2, item.OffId);
            Assert.Equal(42, item.ClientId);
            Assert.Equal(7, item.UserId);
            Assert.Equal(9, item.ByUserId);
            Assert.Equal("https://meet.localhost/join/123", item.TempVal);
            Assert.Equal("123", item.Val2);
            // Val is parsed back with Json.NET, so the meeting must be stored as serialised JSON
            // that keeps its Subject through the round trip.
            Assert.Equal("eConsult", JsonConvert.DeserializeObject<MeetingInformation>(item.Val).Subject);
        }
    }
}
