using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace BLUE.Global.Tools
{
    /// <summary>
    /// Wrapper around an ErrorProvider that lets you keep track
    /// of any Controls that currently have errors associated with them.
    /// </summary>
    public class ErrorTracker
    {
        private ErrorProvider errorProvider;
        private List<Control> errors = new List<Control>();
        public event EventHandler ErrorsChanged;

        public int Count { get { return this.errors.Count; } }

        /// <summary>
        /// Returns the live list, so callers see later changes, and enumerating it while SetError
        /// or ClearErrors runs throws.
        /// </summary>
        public IEnumerable<Control> GetErrorControls()
        {
            return this.errors;
        }

        public bool Contains(Control ctrl)
        {
            return this.errors.Contains(ctrl);
        }

        // Constructor
        public ErrorTracker(ErrorProvider provider)
        {
            this.errorProvider = provider;
        }

        /// <summary>
        /// Null or empty text clears the control's entry; any other text lists the control once.
        /// ErrorsChanged fires on every call.
        /// </summary>
        public void SetError(Control ctl, string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                this.errors.Remove(ctl);
            }
            else if (!this.errors.Contains(ctl))
            {
                this.errors.Add(ctl);
            }
            this.errorProvider.SetError(ctl, text);

            if (this.ErrorsChanged != null)
            {
                this.ErrorsChanged(this, EventArgs.Empty);
            }
        }

        public void ClearErrors(Control ctl)
        {
            // List.Remove drops only the first matching entry.
            this.errors.Remove(ctl);
            this.errorProvider.SetError(ctl, string.Empty);

            if (this.ErrorsChanged != null)
            {
                this.ErrorsChanged(this, EventArgs.Empty);
            }
        }
    }
}
