/*
 * Side positions with implicit values from None (0) to Bottom (4).
 */
namespace BLUE.Global.Abstract
{
    public enum Side
    {
        None,
        Left,
        Right,
        Top,
        Bottom
    }
}
