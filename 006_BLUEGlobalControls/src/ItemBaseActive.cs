/*
 * Extends the base hit test: whenever it finds this item or a descendant, OnMouseClicked is called
 * with the tested coordinates.
 */
namespace BLUE.Global.Controls
{
    public class ItemBaseActive : ItemBase
    {
        public MouseClickDelegate OnMouseClicked;

        public override ItemBase IsWithIn(float iX, float iY)
        {
            ItemBase ret = base.IsWithIn(iX, iY);

            if (ret != null && OnMouseClicked != null)
            {
                OnMouseClicked(iX, iY);
            }

            return ret;
        }
    }
}
