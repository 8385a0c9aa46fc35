// Stand-in for the Topaz SigPlusNET signature-pad SDK, which no registry serves: a control with
// no pad behind it. TabletConnectQuery reports no pad, no strokes ever arrive, and the signature
// image is a blank bitmap of the size set. Only the members the code calls.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Topaz
{
    public class SigPlusNET : Control
    {
        private int _tabletState;
        private int _imageXSize = 500;
        private int _imageYSize = 150;

        public bool TabletConnectQuery()
        {
            return false;
        }

        public int GetTabletState()
        {
            return _tabletState;
        }

        public void SetTabletState(int iState)
        {
            _tabletState = iState;
        }

        public int GetNumberOfStrokes()
        {
            return 0;
        }

        public void ClearTablet()
        {
        }

        public void ClearSigWindow(short iWindow)
        {
        }

        public void SetImageXSize(int iSize)
        {
            _imageXSize = iSize;
        }

        public void SetImageYSize(int iSize)
        {
            _imageYSize = iSize;
        }

        public void SetImagePenWidth(int iWidth)
        {
        }

        public void SetJustifyMode(int iMode)
        {
        }

        public void SetImageFileFormat(int iFormat)
        {
        }

        public Image GetSigImage()
        {
            Bitmap image = new Bitmap(_imageXSize, _imageYSize);
            using (Graphics g = Graphics.FromImage(image))
            {
                g.Clear(Color.White);
            }
            return image;
        }

        protected virtual void OnDeviceArrived(EventArgs e)
        {
        }

        protected virtual void OnDeviceRemoved(EventArgs e)
        {
        }
    }
}
