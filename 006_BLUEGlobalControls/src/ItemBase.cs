/*
 * Forms a tree of lightweight drawable items that are not controls; each stores its position
 * relative to its parent. Absolute coordinates come from adding the offsets of all ancestors, and
 * hit testing and drawing go down the child lists recursively. A host supplies InvalidateParent so
 * that an item can request a repaint. The static pens are shared by every item.
 */
using System.Collections.Generic;
using System.Drawing;

namespace BLUE.Global.Controls
{
    public class ItemBase
    {
        #region Defaults Values

        public static Pen PenLightGrayDash = new Pen(Color.LightGray, 1);
        public static Pen PenLightTomatoDash = new Pen(Color.Tomato, 1);

        public static Pen Pen2 = new Pen(Color.Tomato, 1);
        public static Pen Pen3 = new Pen(Color.Black, 1);

        public static Pen PenRed = new Pen(Color.Red, 1);
        public static Pen PenRedDash = new Pen(Color.Red, 1);

        #endregion

        public delegate void InvalidateDelegate();

        #region Parameters

        public bool Visible = true;
        public bool Enabled = true;
        public float _x = 0;
        public float _y = 0;
        public float Width = 0;
        public float Height = 0;
        public ItemBase Parent = null;
        /// <summary>
        /// Null until the first AddItem, so Items can return null.
        /// </summary>
        protected List<ItemBase> _items;
        public bool AutoWidth = false;
        public string Name;
        public InvalidateDelegate InvalidateParent = null;

        protected bool _isOver = false;

        #endregion

        #region Constructors

        public ItemBase() { }

        public ItemBase(float iX, float iY, float iW, float iH)
            : this()
        {
            X = iX;
            Y = iY;
            Width = iW;
            Height = iH;
        }

        #endregion

        #region Property Accessors / Retrievers

        public float X
        {
            get { return _x; }
            set { _x = value; }
        }

        public float Y
        {
            get { return _y; }
            set { _y = value; }
        }

        protected float rX
        {
            get
            {
                // Adds up the offsets of all ancestors; e.g. a parent at (10,20) with a child at
                // _x 5 gives rX 15.
                if (Parent != null)
                {
                    return Parent.rX + _x;
                }
                else
                {
                    return X;
                }
            }
        }

        protected float rY
        {
            get
            {
                if (Parent != null)
                {
                    return Parent.rY + _y;
                }
                else
                {
                    return Y;
                }
            }
        }

        public RectangleF Bounds
        {
            // The getter reports the absolute position, while the setter stores the given X and Y
            // as the relative offset.
            get { return new RectangleF(new PointF(rX, rY), new SizeF(Width, Height)); }
            set
            {
                X = value.X;
                Y = value.Y;
                Width = value.Width;
                Height = value.Height;
            }
        }

        #endregion

        public void Invalidate()
        {
            if (InvalidateParent != null)
            {
                // Does nothing unless the host has set InvalidateParent.
                InvalidateParent();
            }
        }

        public virtual ItemBase IsWithIn(float iX, float iY)
        {
            ItemBase ret = null;

            #region is mouse over this item
            // A hidden item hides its whole subtree from hit testing.
            if (Visible)
            {
                if (iX >= rX && iX <= (rX + Width) && iY >= rY && iY <= (rY + Height))
                {
                    ret = this;
                }

                // Children are tested even when the point is outside this item, and a later match
                // replaces an earlier one, so the result is the deepest, last-added item that
                // contains the point.
                if (_items != null)
                {
                    foreach (ItemBase item in _items)
                    {
                        ItemBase retl = item.IsWithIn(iX, iY);
                        if (retl != null)
                        {
                            ret = retl;
                        }
                    }
                }
            }
            #endregion

            return ret;
        }

        public virtual int AddItem(ItemBase iItem)
        {
            #region initialize iitems object
            if (_items == null)
            {
                _items = new List<ItemBase>();
            }
            #endregion

            // The item's parent is set on adding; RemoveItem does not reset it.
            iItem.Parent = this;
            _items.Add(iItem);

            if (AutoWidth && _items.Count > 0)
            {
                ItemBase last = _items[_items.Count - 1];
                // Width becomes the right edge of the newest child, e.g. a child at X 40 with
                // width 30 gives Width 70.
                Width = last.X + last.Width;
            }

            // Returns the index of the new child.
            return _items.Count - 1;
        }

        public virtual bool RemoveItem(ItemBase iItem)
        {
            if (_items != null)
            {
                return _items.Remove(iItem);
            }
            else
            {
                return false;
            }
        }

        public virtual bool Clear()
        {
            if (_items != null)
            {
                _items.Clear();
                return true;
            }
            else
            {
                // Returns false when no child was ever added.
                return false;
            }
        }

        public List<ItemBase> Items
        {
            get { return _items; }
        }

        public virtual void Draw(Graphics iG)
        {
            if (Visible)
            {
                if (_items != null)
                {
                    // The base item draws nothing itself; only its children are drawn, in the
                    // order they were added.
                    foreach (ItemBase item in _items)
                    {
                        item.Draw(iG);
                    }
                }
            }
        }

        public override string ToString()
        {
            // Gives the form "Name {x,y,w,h} r{absX,absY}".
            return Name + " {" + X.ToString() + "," + Y.ToString() + "," +
                Width.ToString() + "," + Height.ToString() + "} " +
                "r{" + rX.ToString() + "," + rY.ToString() + "}";
        }
    }
}
