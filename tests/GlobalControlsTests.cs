/*
 * Drives the signature control through simulated mouse input and checks the bitmap it returns. The
 * pad's non-public mouse handlers are called by reflection, so a stroke is drawn without a real
 * pointer.
 */
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BLUE.Global.Abstract;
using BLUE.Global.Controls;
using BLUE.Controls.Common;
using Xunit;

namespace Enterprise.Tests
{
    public class GlobalControlsTests
    {
        /// <summary>
        /// Finds a non-public instance method by name on the control's runtime type and calls it
        /// with a left-button, single-click MouseEventArgs at (iX, iY).
        /// </summary>
        private static void Mouse(Control iControl, string iHandler, int iX, int iY)
        {
            iControl.GetType().GetMethod(iHandler, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(iControl, new object[] { new MouseEventArgs(MouseButtons.Left, 1, iX, iY, 0) });
        }

        [Fact]
        public void SignatureControlGivesBackTheDrawnSignatureAsABitmap()
        {
            using (var form = new Form())
            using (var signature = new VSignatureControl())
            {
                form.Controls.Add(signature);
                // Showing the form gives the control a live window before any drawing is
                // simulated.
                form.Show();
                // Single asserts that the control holds exactly one pad child.
                VSignaturePad pad = signature.Controls.OfType<VSignaturePad>().Single();
                Assert.True(signature.IsEmpty);

                Mouse(pad, "OnMouseDown", 60, 60);
                // A move at the press point comes first, then a move to (120, 80), so one stroke
                // runs from (60, 60) to (120, 80).
                Mouse(pad, "OnMouseMove", 60, 60);
                Mouse(pad, "OnMouseMove", 120, 80);
                Mouse(pad, "OnMouseUp", 120, 80);

                Assert.False(signature.IsEmpty);
                Assert.Equal(SignatureTypes.CLIENT, signature.SigType);
                using (Bitmap image = signature.SignatureBitmap)
                {
                    Assert.Equal(pad.Size, image.Size);
                    // (90, 70) is the midpoint of that stroke, so a dark pixel there shows the
                    // line reached the bitmap.
                    Assert.True(image.GetPixel(90, 70).GetBrightness() < 0.2f);
                }

                signature.ClearSignaturePad();
                Assert.True(signature.IsEmpty);
                // After clearing, the control reports empty and hands out no bitmap at all.
                Assert.Null(signature.SignatureBitmap);
            }
        }
    }
}
