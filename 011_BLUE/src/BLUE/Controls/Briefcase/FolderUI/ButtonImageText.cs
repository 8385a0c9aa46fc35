/*
 * Holds the data for one clickable text-and-icon item as a designer component: name, text, icon,
 * tag, enabled flag, hover flag and a drawing rectangle. It draws nothing and handles no input
 * itself. Callers that set IsHovered get MouseEnter or MouseLeave, callers that call Clicked get
 * OnMouseUp, and changes to Text raise TextChanged.
 */
using System;
using System.ComponentModel;
using System.Drawing;

namespace BLUE.Controls.Briefcase.FolderUI
{
    public class ButtonImageText : Component
    {
        #region Events

        /// <summary>
        /// Raised by the Text setter only when the new value differs from the stored one.
        /// </summary>
        public event EventHandler TextChanged;
        /// <summary>
        /// MouseEnter and MouseLeave are raised only by the IsHovered setter, on a change of that
        /// flag.
        /// </summary>
        public event EventHandler MouseEnter;
        public event EventHandler MouseLeave;
        /// <summary>
        /// Raised only by Clicked, not by any mouse input handled in this class.
        /// </summary>
        public event EventHandler OnMouseUp;

        #endregion

        #region variables

        private string _name;
        private string _text;
        private object _tag;
        private Image _icon;
        private bool _enabled = true;
        private bool _isHovered;
        private RectangleF _bounds;
        #endregion

        #region public functions

        [Browsable(false)]
        public  Font Font
        {
            get;
            set;
        }

        /// <summary>
        /// Hidden from the property grid because a sited component takes its name from the site.
        /// </summary>
        [Browsable(false)]
        public string Name
        {
            get
            {
                // When sited, the site's name wins and is copied into _name on every read, so a
                // value assigned earlier is replaced.
                if (Site != null)
                {
                    _name = Site.Name;
                }
                return _name;
            }
            set { _name = value; }
        }

        [DefaultValue("")]
        public string Text
        {
            get { return _text; }
            set
            {
                // Strings compare by value here, so assigning equal text, or null over null,
                // raises no event.
                if (_text != value)
                {
                    _text = value;
                    if (TextChanged != null)
                        TextChanged(this, EventArgs.Empty);
                }
            }
        }

        [DefaultValue(null)]
        [TypeConverter(typeof(StringConverter))]
        public object Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }

        [DefaultValue(null)]
        public Image Icon
        {
            get { return _icon; }
            set { _icon = value; }
        }

        [DefaultValue(true)]
        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                // Only stores the flag; it raises no event and changes no other member.
                if (_enabled != value)
                {
                    _enabled = value;
                }
            }
        }

        /// <summary>
        /// Runtime-only state, kept out of the designer and its serialization.
        /// </summary>
        [
        Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        public bool IsHovered
        {
            get { return _isHovered; }
            set
            {
                // Fires MouseEnter on a change from false to true and MouseLeave on a change from
                // true to false; assigning the current value fires nothing.
                if (_isHovered != value)
                {
                    _isHovered = value;
                    if (_isHovered)
                    {
                        if (MouseEnter != null) { MouseEnter(this, EventArgs.Empty); }
                    }
                    else
                    {
                        if (MouseLeave != null) { MouseLeave(this, EventArgs.Empty); }
                    }
                }
            }
        }

        /// <summary>
        /// Internal, so only code in the same assembly can set it; nothing in this class reads it.
        /// </summary>
        [
        Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        internal RectangleF Bounds
        {
            get { return _bounds; }
            set { _bounds = value; }
        }

        #endregion

        public override string ToString()
        {
            // A null or empty Name falls back to Component.ToString.
            if (!(string.IsNullOrEmpty(Name)))
            {
                return Name;
            }
            return base.ToString();
        }

        /// <summary>
        /// Lets the owner report a click; the event is raised only when it has subscribers.
        /// </summary>
        public void Clicked()
        {
            if (OnMouseUp != null) { OnMouseUp(this, EventArgs.Empty); }
        }
    }
}
