/*
 * Defines a callback signature taking a pointer's X and Y coordinates.
 */
namespace BLUE.Global.Controls
{
    public delegate void MouseClickDelegate(float iX, float iY);
}
