using System;
using System.Windows.Forms;

namespace BLUE.Global.Controls
{
    /// <summary>
    /// Grid cell holding a DateTime, shown with the short date format "d" and edited through
    /// DataGridViewCalendarEditingControl.
    /// </summary>
    public class DataGridViewCalendarCell : System.Windows.Forms.DataGridViewTextBoxCell
    {
        public DataGridViewCalendarCell()
            : base()
        {
            this.Style.Format = "d";
        }

        /// <summary>
        /// Any failure, such as a value that is not a DateTime or another editing control type, is
        /// swallowed and leaves the editor unset.
        /// </summary>
        public override void InitializeEditingControl(int rowIndex, object initialFormattedValue,
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle)
        {
            try
            {
                base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
                DataGridViewCalendarEditingControl ctl = DataGridView.EditingControl as DataGridViewCalendarEditingControl;

                // An empty cell opens the editor on the current date and time from
                // DefaultNewRowValue.
                if (Value == null)
                {
                    ctl.Value = (DateTime)this.DefaultNewRowValue;
                }
                else
                {
                    // take whatever the cell has
                    ctl.Value = (DateTime)this.Value;
                }
            }
            catch
            {
            }
        }

        public override Type EditType
        {
            get
            {
                // return the type of the editing contol that CalendarCell uses
                return typeof(DataGridViewCalendarEditingControl);
            }
        }

        public override Type ValueType
        {
            get
            {
                // return the type of the value that CalendarCell contains

                return typeof(DateTime);
            }
        }

        public override object DefaultNewRowValue
        {
            get
            {
                // use the current date and time as the default value
                return DateTime.Now;
            }
        }
    }
}
