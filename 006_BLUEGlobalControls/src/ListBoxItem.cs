/*
 * Holds the display text and an arbitrary tag object for one list box entry, and ToString returns
 * the text so the list shows it.
 */
using System;

namespace BLUE.Global.Controls
{
    public class ListBoxItem
    {
        private object _tag = null;
        private string _text = null;

        public object Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }

        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }

        public ListBoxItem(object iTag, string iText)
        {
            Tag = iTag;
            Text = iText;
        }

        public override string ToString()
        {
            return Text;
        }

        public Int32 TagAsInt32()
        {
            try
            {
                // Unboxing succeeds only when Tag holds a boxed Int32; any other type, such as a
                // long or a string, or null, throws, and 0 is returned.
                return (Int32)Tag;
            }
            catch
            {
                return 0;
            }
        }

        public String TagAsString()
        {
            return Tag.ToString();
        }
    }
}
