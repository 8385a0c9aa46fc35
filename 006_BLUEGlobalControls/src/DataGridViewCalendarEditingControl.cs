/*
 * Edits a date inside a DataGridView cell with a date picker in short date format. The grid
 * supplies itself and the row through the editing properties, reads the value as short-date text
 * and sets it back from text. Each change reaches the grid through OnValueChanged, which marks the
 * control as changed and the current cell as dirty.
 */
using System;
using System.Windows.Forms;

namespace BLUE.Global.Controls
{
    /// <summary>
    /// The date picker that edits a DataGridViewCalendarCell, in the cell's short date format.
    /// </summary>
    public class DataGridViewCalendarEditingControl : DateTimePicker, IDataGridViewEditingControl
    {
        public DataGridViewCalendarEditingControl()
        {
            Format = DateTimePickerFormat.Short;
        }

        public DataGridView EditingControlDataGridView { get; set; }

        public int EditingControlRowIndex { get; set; }

        public bool EditingControlValueChanged { get; set; }

        public object EditingControlFormattedValue
        {
            // The time of day is dropped: only the date part, in the current culture's short date
            // form, goes back to the grid.
            get { return Value.ToShortDateString(); }
            set
            {
                // Only strings are taken; any other value, null included, leaves the date
                // unchanged, and text that DateTime.Parse cannot read throws FormatException.
                string text = value as string;
                if (text != null)
                {
                    Value = DateTime.Parse(text);
                }
            }
        }

        public Cursor EditingPanelCursor
        {
            get { return base.Cursor; }
        }

        public bool RepositionEditingControlOnValueChange
        {
            // False: a value change never makes the grid move or resize the control.
            get { return false; }
        }

        public object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
        {
            return EditingControlFormattedValue;
        }

        public void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle)
        {
            Font = dataGridViewCellStyle.Font;
            CalendarForeColor = dataGridViewCellStyle.ForeColor;
            CalendarMonthBackground = dataGridViewCellStyle.BackColor;
        }

        /// <summary>
        /// The picker keeps the keys that move within a date; the grid gets the others.
        /// </summary>
        public bool EditingControlWantsInputKey(Keys keyData, bool dataGridViewWantsInputKey)
        {
            // Masking with KeyCode drops Shift, Control and Alt, so Shift+Left is kept just like
            // Left.
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Left:
                case Keys.Up:
                case Keys.Down:
                case Keys.Right:
                case Keys.Home:
                case Keys.End:
                case Keys.PageDown:
                case Keys.PageUp:
                    return true;
                default:
                    // Other keys stay with the picker only when the grid does not want them.
                    return !dataGridViewWantsInputKey;
            }
        }

        public void PrepareEditingControlForEdit(bool selectAll)
        {
        }

        /// <summary>
        /// Tells the grid that the cell's value changed.
        /// </summary>
        protected override void OnValueChanged(EventArgs eventargs)
        {
            // Set before the grid is notified, so the grid sees the control as changed when it
            // reacts to the dirty notice.
            EditingControlValueChanged = true;
            if (EditingControlDataGridView != null)
            {
                EditingControlDataGridView.NotifyCurrentCellDirty(true);
            }
            base.OnValueChanged(eventargs);
        }
    }
}
