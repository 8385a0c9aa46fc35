/*
 * A flat WinForms button that shows a different image, background image and text color for each of
 * three pointer states. It keeps one set of these for unchecked and one for checked, plus optional
 * disabled images. Most properties only store values. Mouse and focus overrides assign State,
 * whose setter calls UpdateVisualization; that picks the set matching Checked, and SetVisual
 * pushes the current state's values into the base Button, falling back when one is null or
 * Color.Empty. Back colors take a separate path through FlatAppearance, and SetBackColors swaps
 * them whenever Checked is assigned.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BLUE.Controls.Generic
{
    public class VImageButton : Button
    {
        /// <summary>
        /// Drives SetVisual: Default after the pointer leaves or focus is lost; Over on hover,
        /// keyboard focus or after a release; Down while an enabled button is pressed.
        /// </summary>
        public enum ButtonState
        {
            Default,
            Over,
            Down
        }

        /// <summary>
        /// The class's own enabled flag. It gates the mouse and click overrides and selects the
        /// disabled images, but nothing here writes the base control's Enabled, so the control
        /// keeps receiving input while this is false.
        /// </summary>
        private bool _enabled = true;
        private Image _image;
        private Image _imageChecked;
        private Image _imageDisabled;
        private Image _backgroundImage;
        private Image _backgroundImageChecked;
        private Image _backgroundImageDisabled;
        /// <summary>
        /// Color fields not set elsewhere stay Color.Empty, which SetForecolor treats as unset.
        /// </summary>
        private Color _forecolor;
        private Color _forecolorChecked;
        private Image _imageOver;
        private Image _imageOverChecked;
        private Image _backgroundImageOver;
        private Image _backgroundImageOverChecked;
        private Color _forecolorOver;
        private Color _forecolorOverChecked;
        private Image _imageDown;
        private Image _imageDownChecked;
        private Image _backgroundImageDown;
        private Image _backgroundImageDownChecked;
        private Color _forecolorDown;
        private Color _forecolorDownChecked;
        private bool _checkOnClick;
        private bool _checked;
        private ButtonState _state;
        /// <summary>
        /// Back colors start Transparent; the BackColor and BackColorChecked setters skip
        /// BorderColor for that value.
        /// </summary>
        private Color _backColor = Color.Transparent;
        private Color _backColorChecked = Color.Transparent;
        private Color _backColorOver = Color.Transparent;
        private Color _backColorOverChecked = Color.Transparent;
        private Color _backColorDown = Color.Transparent;
        private Color _backColorDownChecked = Color.Transparent;

        public VImageButton()
            : base()
        {
            // Assigning State already runs UpdateVisualization. With nothing set yet, it clears
            // the base images and passes the still-empty ForeColor on.
            State = ButtonState.Default;

            // The FlatAppearance colors used throughout only take effect in Flat style; border
            // size 0 hides the border line.
            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderSize = 0;

            ForeColor = SystemColors.ControlText;
            // These are set explicitly, so they are not Empty and never fall back to ForeColor.
            // Setting ForeColor to Red later still shows ControlText on hover and press unless
            // ForeColorOver and ForeColorDown are set too.
            ForeColorOver = SystemColors.ControlText;
            ForeColorDown = SystemColors.ControlText;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }


        public event System.EventHandler CheckedChanged;

        #region Custom properties

        [
        Category("Custom Design"),
        DefaultValue(true),
        ]
        public bool Enabled
        {
            set
            {
                // Rerunning UpdateVisualization makes disabled images appear or disappear at once.
                // Text and back colors have no disabled variant and stay as they are.
                _enabled = value;
                UpdateVisualization();
            }
            get
            {
                return _enabled;
            }
        }

        #region Default

        [
        Category("Custom Design Image"),
        DefaultValue((string)null)
        ]
        public Image Image
        {
            get
            {
                return _image;
            }
            set
            {
                // Also writes base.Image so the picture shows straight away. Assigning the same
                // reference again does nothing.
                if (this._image != value)
                {
                    _image = value;
                    base.Image = value;
                }
            }
        }

        [
        Category("Custom Design Image"),
        DefaultValue((string)null)
        ]
        public Image ImageChecked
        {
            get
            {
                return _imageChecked;
            }
            set
            {
                // Only stored, like the other checked, Over and Down images and colors. It reaches
                // the screen on the next UpdateVisualization, that is the next State, Enabled or
                // Checked assignment.
                if (this._imageChecked != value)
                {
                    _imageChecked = value;
                }
            }
        }

        [
        Category("Custom Design Image"),
        DefaultValue((string)null)
        ]
        public Image ImageDisabled
        {
            get
            {
                return _imageDisabled;
            }
            set
            {
                // While _enabled is false, SetImage shows this instead of the chosen state image.
                // If it is null, a disabled button shows its normal state image.
                if (this._imageDisabled != value)
                {
                    _imageDisabled = value;
                }
            }
        }

        [
        Category("Custom Design Background"),
        DefaultValue((string)null)
        ]
        public Image BackgroundImage
        {
            get
            {
                return _backgroundImage;
            }
            set
            {
                if (this._backgroundImage != value)
                {
                    // Written to the base at once. It is also the fallback for a checked button in
                    // Default state that has no BackgroundImageChecked.
                    _backgroundImage = value;
                    base.BackgroundImage = value;
                }
            }
        }

        [
        Category("Custom Design Background"),
        DefaultValue((string)null)
        ]
        public Image BackgroundImageChecked
        {
            get
            {
                return _backgroundImageChecked;
            }
            set
            {
                if (this._backgroundImageChecked != value)
                {
                    _backgroundImageChecked = value;
                }
            }
        }

        [
        Category("Custom Design Background"),
        DefaultValue((string)null)
        ]
        public Image BackgroundImageDisabled
        {
            get
            {
                return _backgroundImageDisabled;
            }
            set
            {
                if (this._backgroundImageDisabled != value)
                {
                    _backgroundImageDisabled = value;
                }
            }
        }

        [
        Category("Custom Design Forecolor"),
        DefaultValue(typeof(Color), "ControlText")
        ]
        public Color ForeColor
        {
            set
            {
                // Written to the base at once. It is the text color of the unchecked Default
                // state, and of the checked Default state when ForecolorChecked is Empty.
                this._forecolor = value;
                base.ForeColor = value;
            }
            get
            {
                return _forecolor;
            }
        }

        [
        Category("Custom Design Forecolor"),
        DefaultValue(typeof(Color), "ControlText")
        ]
        public Color ForecolorChecked
        {
            get
            {
                return _forecolorChecked;
            }
            set
            {
                this._forecolorChecked = value;
            }
        }

        [
        Category("Custom Design Background"),
        DefaultValue(typeof(Color), "Transparent")
        ]
        public new Color BackColor
        {
            get { return _backColor; }
            // Hides the base property; SetBackColors copies this value back into base.BackColor
            // whenever Checked is assigned false.
            set
            {
                this._backColor = value;
                base.BackColor = value;
                // FlatButtonAppearance.BorderColor does not accept Transparent, hence the guard.
                if (value != Color.Transparent)
                {
                    FlatAppearance.BorderColor = value;
                }
            }
        }

        [
        Category("Custom Design Background"),
        DefaultValue(typeof(Color), "Transparent")
        ]
        public Color BackColorChecked
        {
            get { return _backColorChecked; }
            set
            {
                // SetBackColors reads the FlatAppearance.CheckedBackColor copy, not the field, so
                // this setter is what gives a checked button its back color. That color reaches
                // the base only on the next Checked assignment, while the border color changes
                // here at once, even when unchecked.
                this._backColorChecked = value;
                FlatAppearance.CheckedBackColor = value;
                if (value != Color.Transparent)
                {
                    FlatAppearance.BorderColor = value;
                }
            }
        }

        #endregion

        #region Over

        [
        Category("Custom Design Image"),
        DefaultValue((string)null)
        ]
        public Image ImageOver
        {
            get
            {
                return _imageOver;
            }
            set
            {
                // Shown in Over state for an unchecked button; when null, SetVisual falls back to
                // Image.
                _imageOver = value;
            }
        }

        [
        Category("Custom Design Image"),
        DefaultValue((string)null)
        ]
        public Image ImageOverChecked
        {
            get
            {
                return _imageOverChecked;
            }
            set
            {
                // When this is null, the checked Over state falls back to ImageChecked, not to
                // Image. If both are null, the base image is cleared.
                _imageOverChecked = value;
            }
        }

        [
        Category("Custom Design Background"),
        DefaultValue((string)null)
        ]
        public Image BackgroundImageOver
        {
            get
            {
                return _backgroundImageOver;
            }
            set
            {
                _backgroundImageOver = value;
            }
        }

        [
        Category("Custom Design Background"),
        DefaultValue((string)null)
        ]
        public Image BackgroundImageOverChecked
        {
            get
            {
                return _backgroundImageOverChecked;
            }
            set
            {
                _backgroundImageOverChecked = value;
            }
        }

        [
        Category("Custom Design Forecolor"),
        DefaultValue(typeof(Color), "ControlText")
        ]
        public Color ForeColorOver
        {
            set
            {
                this._forecolorOver = value;
            }
            get
            {
                return _forecolorOver;
            }
        }

        [
        Category("Custom Design Forecolor"),
        DefaultValue(typeof(Color), "Black")
        ]
        public Color ForecolorOverChecked
        {
            get
            {
                return _forecolorOverChecked;
            }
            set
            {
                this._forecolorOverChecked = value;
            }
        }

        [
        Category("Custom Design Background"),
        DefaultValue(typeof(Color), "Transparent")
        ]
        public Color BackColorOver
        {
            get { return _backColorOver; }
            set
            {
                // Goes straight into FlatAppearance.MouseOverBackColor, which paints the hover
                // back color, whether or not the button is checked. SetBackColors rewrites it with
                // this or BackColorOverChecked on each Checked assignment.
                this._backColorOver = value;
                FlatAppearance.MouseOverBackColor = value;
            }
        }

        [
        Category("Custom Design Background"),
        DefaultValue(typeof(Color), "Transparent")
        ]
        public Color BackColorOverChecked
        {
            get { return _backColorOverChecked; }
            set
            {
                // Only stored; SetBackColors copies it into MouseOverBackColor when Checked is
                // assigned true.
                this._backColorOverChecked = value;
            }
        }

        #endregion

        #region Down

        [
        Category("Custom Design Image"),
        DefaultValue((string)null)
        ]
        public Image ImageDown
        {
            get
            {
                return _imageDown;
            }
            set
            {
                _imageDown = value;
            }
        }

        [
        Category("Custom Design Image"),
        DefaultValue((string)null)
        ]
        public Image ImageDownChecked
        {
            get
            {
                return _imageDownChecked;
            }
            set
            {
                _imageDownChecked = value;
            }
        }

        [
        Category("Custom Design Background"),
        DefaultValue((string)null)
        ]
        public Image BackgroundImageDown
        {
            get
            {
                return _backgroundImageDown;
            }
            set
            {
                _backgroundImageDown = value;
            }
        }

        [
        Category("Custom Design Background"),
        DefaultValue((string)null)
        ]
        public Image BackgroundImageDownChecked
        {
            get
            {
                return _backgroundImageDownChecked;
            }
            set
            {
                _backgroundImageDownChecked = value;
            }
        }

        [
        Category("Custom Design Forecolor"),
        DefaultValue(typeof(Color), "ControlText")
        ]
        public Color ForeColorDown
        {
            set
            {
                this._forecolorDown = value;
            }
            get
            {
                return _forecolorDown;
            }
        }

        [
        Category("Custom Design Forecolor"),
        DefaultValue(typeof(Color), "ControlText")
        ]
        public Color ForeColorDownChecked
        {
            get
            {
                return _forecolorDownChecked;
            }
            set
            {
                this._forecolorDownChecked = value;
            }
        }

        [
        Category("Custom Design Background"),
        DefaultValue(typeof(Color), "Transparent")
        ]
        public Color BackColorDown
        {
            get { return _backColorDown; }
            set
            {
                // Goes straight into FlatAppearance.MouseDownBackColor; SetBackColors rewrites it
                // with this or BackColorDownChecked on each Checked assignment.
                this._backColorDown = value;
                FlatAppearance.MouseDownBackColor = value;
            }
        }

        [
        Category("Custom Design Background"),
        DefaultValue(typeof(Color), "Transparent")
        ]
        public Color BackColorDownChecked
        {
            get { return _backColorDownChecked; }
            set
            {
                // Only stored; SetBackColors copies it into MouseDownBackColor when Checked is
                // assigned true.
                this._backColorDownChecked = value;
            }
        }

        #endregion

        [
        Category("Custom Design"),
        DefaultValue(false),
        ]
        public bool CheckOnClick
        {
            set
            {
                // When true, a left-button release on an enabled button toggles Checked in
                // OnMouseUp.
                this._checkOnClick = value;
            }
            get
            {
                return _checkOnClick;
            }
        }

        [
        Category("Custom Design"),
        DefaultValue(false),
        ]
        public bool Checked
        {
            set
            {
                bool oldvalue = this._checked;
                this._checked = value;
                // CheckedChanged fires only on a real change, and before the visuals update, so
                // handlers see the new value with the old look.
                if (this._checked != oldvalue)
                {
                    if (CheckedChanged != null) { CheckedChanged(this, EventArgs.Empty); }
                }
                // These run on every assignment, so assigning the current value again reapplies
                // changed checked-set or back-color properties.
                UpdateVisualization();
                SetBackColors(value);
                this.Invalidate();
            }
            get
            {
                return _checked;
            }
        }

        #endregion Custom properties

        protected ButtonState State
        {
            get
            {
                return _state;
            }
            set
            {
                // Every assignment reapplies the visuals, even when the state is unchanged.
                _state = value;
                UpdateVisualization();
            }
        }

        private void UpdateVisualization()
        {
            // Checked selects which nine values reach SetVisual; the unchecked getters return the
            // stored fields, not what the base currently shows.
            if (Checked)
            {
                SetVisual(ImageChecked, ImageOverChecked, ImageDownChecked,
                          BackgroundImageChecked, BackgroundImageOverChecked, BackgroundImageDownChecked,
                          ForecolorChecked, ForecolorOverChecked, ForeColorDownChecked);
            }
            else
            {
                SetVisual(Image, ImageOver, ImageDown,
                          BackgroundImage, BackgroundImageOver, BackgroundImageDown,
                          ForeColor, ForeColorOver, ForeColorDown);
            }

        }

        /// <summary>
        /// In Default state, missing checked values fall back to the unchecked BackgroundImage,
        /// Image and ForeColor. Over and Down fall back to the Default value of the same set.
        /// Example: checked, Down and BackgroundImageDownChecked null gives base.BackgroundImage =
        /// BackgroundImageChecked, which may itself be null.
        /// </summary>
        private void SetVisual(Image iDefault, Image iOver, Image iDown, 
                                    Image iBkgDefault, Image iBkgOver, Image iBkgDown,
                                    Color iDefaultColor, Color iOverColor, Color iDownColor)
        {
            switch (_state)
            {
                case ButtonState.Default:
                    {
                        SetBkgImage(iBkgDefault, BackgroundImage);
                        SetImage(iDefault, Image);
                        SetForecolor(iDefaultColor, ForeColor);
                        break;
                    }
                case ButtonState.Over:
                    {
                        SetBkgImage(iBkgOver, iBkgDefault);
                        SetImage(iOver, iDefault);
                        SetForecolor(iOverColor, iDefaultColor);
                        break;
                    }
                case ButtonState.Down:
                    {
                        SetBkgImage(iBkgDown, iBkgDefault);
                        SetImage(iDown, iDefault);
                        SetForecolor(iDownColor, iDefaultColor);
                        break;
                    }
            }
        }

        private void SetImage(Image iImage, Image iDefault)
        {
            // The state image or its fallback is picked first, so ImageDisabled can replace it
            // below while _enabled is false.
            if (iImage == null)
            {
                base.Image = iDefault;
            }
            else
            {
                base.Image = iImage;
            }
            if (!(_enabled) && (ImageDisabled != null))
            {
                base.Image = ImageDisabled;
            }
        }

        private void SetBkgImage(Image iImage, Image iDefault)
        {
            // Same order as SetImage, with BackgroundImageDisabled as the override.
            if (iImage == null)
            {
                base.BackgroundImage = iDefault;
            }
            else
            {
                base.BackgroundImage = iImage;
            }
            if (!(_enabled) && (BackgroundImageDisabled != null))
            {
                base.BackgroundImage = BackgroundImageDisabled;
            }
        }

        private void SetForecolor(Color iColor, Color iDefault)
        {
            // Color.Empty counts as unset; if the fallback is Empty too, Empty itself is passed to
            // the base ForeColor.
            if (iColor == Color.Empty)
            {
                base.ForeColor = iDefault;
                return;
            }
            base.ForeColor = iColor;
        }

        private void SetBackColors(bool iChecked)
        {
            // Checked loads the checked hover and press colors. The base back color and, unless
            // Transparent, the border color come from FlatAppearance.CheckedBackColor.
            if (iChecked)
            {
                FlatAppearance.MouseOverBackColor = BackColorOverChecked;
                FlatAppearance.MouseDownBackColor = BackColorDownChecked;
                base.BackColor = FlatAppearance.CheckedBackColor;
                if (FlatAppearance.CheckedBackColor != Color.Transparent)
                {
                    FlatAppearance.BorderColor = FlatAppearance.CheckedBackColor;
                }
            }
            else
            {
                // Unchecked restores the unchecked colors from the properties; the border color is
                // not reset here.
                FlatAppearance.MouseOverBackColor = BackColorOver;
                FlatAppearance.MouseDownBackColor = BackColorDown;
                base.BackColor = BackColor;
            }
        }

        #region WinForm Events / Overrides

        protected override void OnMouseEnter(EventArgs e)
        {
            // The MouseEnter event is raised only when enabled, but State becomes Over either way.
            // A disabled button without disabled images therefore still shows its hover image and
            // color.
            if (_enabled)
            {
                base.OnMouseEnter(e);
            }
            State = ButtonState.Over;
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            // As in OnMouseEnter, the state resets even when the event is suppressed.
            if (_enabled)
            {
                base.OnMouseLeave(e);
            }
            State = ButtonState.Default;
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            // Focus leaving resets the state only for an enabled button.
            if (_enabled)
            {
                State = ButtonState.Default;
            }
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            // NotifyDefault(false) keeps the focused button from being drawn as the form's default
            // button.
            NotifyDefault(false);
            // Keyboard focus shows the Over look, but only when focus really sits in this control.
            if ((_enabled) && (this.ContainsFocus))
            {
                State = ButtonState.Over;
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // While disabled, both the MouseDown event and the Down state are skipped, so no
            // pressed look appears.
            if (_enabled)
            {
                base.OnMouseDown(e);
                State = ButtonState.Down;
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (_enabled)
            {
                base.OnMouseUp(e);
                // Toggling happens while State is still Down, which repaints the Down visuals of
                // the new set. State = Over then applies the Over visuals of that same set. Only
                // the left button toggles.
                if ((e.Button == MouseButtons.Left) && (CheckOnClick))
                {
                    Checked = !Checked;
                }
                State = ButtonState.Over;
            }
        }

        protected override void OnClick(EventArgs e)
        {
            // Blocks the Click event while _enabled is false, since the base control itself stays
            // enabled and would raise it.
            if (_enabled)
            {
                base.OnClick(e);
            }
        }

        /// <summary>
        /// Returning false stops the focus rectangle from being drawn.
        /// </summary>
        protected override bool ShowFocusCues
        {
            get
            {
                return false;
            }
        }

        #endregion


    }

}
