/*
 * Declares methods returning a System.Drawing rectangle and a snapshot Image.
 */
using System.Drawing;

namespace BLUE.Abstract.Generic
{
    public interface IVMediaItem
    {
        Rectangle OrigRectangle();
        Image GetSnapShot();
    }
}
