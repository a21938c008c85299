using System;
using System.Windows.Forms;

namespace MailClient.UI.Controls
{
    /// <summary>
    /// The date picker the grid edits dates with: a WinForms DateTimePicker whose value may be
    /// empty (null, shown unchecked) and which takes a border style like the other edit controls.
    /// </summary>
    public class DateTimePicker : System.Windows.Forms.DateTimePicker
    {
        private BorderStyle borderStyle = BorderStyle.Fixed3D;

        public DateTimePicker()
        {
            this.ShowCheckBox = true;
        }

        /// <summary>
        /// The grid draws the cell frame itself and asks for none. WinForms draws the picker's
        /// frame, so the value is only kept.
        /// </summary>
        public BorderStyle BorderStyle
        {
            get { return borderStyle; }
            set { borderStyle = value; }
        }

        /// <summary>
        /// The background of the drop-down calendar.
        /// </summary>
        public System.Drawing.Color CalendarBackColor
        {
            get { return this.CalendarMonthBackground; }
            set { this.CalendarMonthBackground = value; }
        }

        /// <summary>
        /// The chosen date, or null when the box is unchecked.
        /// </summary>
        public new DateTime? Value
        {
            get { return this.Checked ? base.Value : (DateTime?)null; }
            set
            {
                if (value.HasValue)
                {
                    base.Value = value.Value;
                    this.Checked = true;
                }
                else
                {
                    this.Checked = false;
                }
            }
        }
    }
}
