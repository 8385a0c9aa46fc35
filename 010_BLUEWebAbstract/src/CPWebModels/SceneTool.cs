/*
 * Renders a scene to a bitmap. It starts from a white canvas of the scene's size and draws each
 * media item in list order, so later items cover earlier ones. Text shrinks until it fits its box.
 * Images come from a local folder when a web path is given and otherwise from a remote resource,
 * and videos show a poster image. A missing picture leaves an outline instead, and items of any
 * other type are skipped.
 */
using System.Drawing;
using System.IO;
using System.Net;
using BLUE.Abstract;
using BLUE.Abstract.ChairSide;

namespace BLUE.Web.Abstract.CPWebModels
{

    public class SceneTool
    {        
        /// <summary>
        /// Without a web path, every image is fetched from the remote resource.
        /// </summary>
        public Bitmap PSceneSnapShot(PScene iPScene)
        {
            return this.PSceneSnapShot(iPScene, null);
        }

        public Bitmap PSceneSnapShot(PScene iPScene, string iWebPath)
        {
            Font font;
            // The bitmap is returned undisposed, so the caller owns it; only the Graphics object
            // is released here.
            Bitmap bmp = new Bitmap(iPScene.width, iPScene.height);
            using (Graphics gfx = Graphics.FromImage(bmp))
            {
                gfx.Clear(Color.White);

                foreach (BLUE.Abstract.Generic.MediaItem item in iPScene.MediaItems)
                {
                    switch (item.Type)
                    {
                        case MediaItemType.Text:
                            font = new Font("Arial", item.fontSize);
                            
                            // Shrinks the font 1 point at a time, for up to 100 tries, until the
                            // text wrapped at the box width is no taller than the box. For
                            // example, size 12 in a box where the text fits at 9 goes 12, 11, 10,
                            // 9 and stops. If the size would drop under 1, it is pinned at 1.
                            // After 100 tries the text is drawn at whatever size was reached, even
                            // if it overflows.
                            float _TempSize = item.fontSize;
                            Size _PropSize = item.Bounds.Size;

                            for (int iteration = 0; iteration < 100; iteration++)
                            {
                                if (gfx.MeasureString(item.value, font, item.Bounds.Width).Height <= _PropSize.Height)
                                {
                                    break;
                                }
                                else
                                {
                                    _TempSize = _TempSize - 1;
                                    if (_TempSize < 1f)
                                    {
                                        font = new Font(font.FontFamily, 1f, font.Style);
                                        break;
                                    }
                                    font = new Font(font.FontFamily, _TempSize, font.Style);
                                }
                            }

                            // Text is drawn into item.Bounds unscaled; zoom applies only to images
                            // and videos.
                            gfx.DrawString(item.value, font, Brushes.Black, item.Bounds);
                            break;
                        case MediaItemType.Image:

                            // Scales the box by zoom and truncates each part to an int: X 10, Y
                            // 20, width 100 and height 50 at zoom 1.5 give 15, 30, 150 and 75.
                            Rectangle _Bounds1 = new Rectangle((int)(item.Bounds.X * item.zoom), (int)(item.Bounds.Y * item.zoom),
                                 (int)(item.Bounds.Width * item.zoom), (int)(item.Bounds.Height * item.zoom));

                            if (iWebPath != null)
                            {
                                // The path is joined to the file name as plain text, so iWebPath
                                // must end with a separator.
                                if (File.Exists(iWebPath + item.value))
                                {
                                    using (Image filetoDisplay = Image.FromFile(iWebPath + item.value))
                                    {
                                        // An existing file is drawn into item.Bounds as given,
                                        // while the black outline for a missing file uses the
                                        // zoomed box.
                                        gfx.DrawImage(filetoDisplay, item.Bounds);
                                    }
                                }
                                else
                                {
                                    gfx.DrawRectangle(Pens.Black, _Bounds1);
                                }
                            }
                            else
                            {
                                WebRequest req = WebRequest.Create("https://sharedservices.example/qrresource.aspx?id=1&rt=8&ofid=0&oid=0&f=" + item.value);
                                // The request is made outside the try, so a failed request leaves
                                // the method with an exception. Only a reply that cannot be
                                // decoded into a bitmap gets the gray outline.
                                Stream stream = req.GetResponse().GetResponseStream();
                                
                                Image _TImage = null;
                                try
                                {
                                    _TImage = new Bitmap(stream);
                                }
                                catch (System.Exception ex)
                                {
                                    // Do nothing! Just leave the image blank.  
                                }

                                if (_TImage != null)
                                {
                                    gfx.DrawImage(_TImage, _Bounds1);
                                }
                                else
                                {
                                    gfx.DrawRectangle(Pens.LightGray, _Bounds1);
                                }

                                req.Abort();
                            }
                            break;
                        case MediaItemType.Video:
                            Rectangle _VBounds = new Rectangle((int)(item.Bounds.X * item.zoom), (int)(item.Bounds.Y * item.zoom),
                                 (int)(item.Bounds.Width * item.zoom), (int)(item.Bounds.Height * item.zoom));

                            // Removes ".mov" wherever it appears, so "intro.mov" asks for the
                            // poster "intro.jpg". Other names get ".jpg" added as they are.
                            string _Value = item.value.Replace(".mov", "");
                            WebRequest _Request = WebRequest.Create("https://sharedservices.example/Images/posters/" + _Value + ".jpg");

                            // A poster that is missing or cannot be decoded leaves _Image null,
                            // and a light-gray outline marks the spot.
                            Image _Image = null;
                            try
                            {
                                // Here the request sits inside the try, so both a failed request
                                // and an undecodable reply fall back to the gray outline.
                                _Image = new Bitmap(_Request.GetResponse().GetResponseStream());
                            }
                            catch (System.Exception)
                            {
                                // Leave the poster blank.
                            }
                            if (_Image != null)
                            {
                                gfx.DrawImage(_Image, _VBounds);
                            }
                            else
                            {
                                gfx.DrawRectangle(Pens.LightGray, _VBounds);
                            }
                            
                            _Request.Abort();
                            break;
                    }
                }
            }

            return bmp;
        }        
    }
}
