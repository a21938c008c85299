using MailClient.UI.Controls.controlFreebusy;
using System;
using System.Windows.Forms;

namespace MailClient.UI.Controls.controlFreebusy
{
    /// <summary>
    /// Grid cell for attendee names that edits through the contact text box control instead of a
    /// plain text box.
    /// </summary>
    public class DataGridAttendeeCell : DataGridViewTextBoxCell
    {
        public override void InitializeEditingControl(int rowIndex, Object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
        {
            // The editing control is the type named by EditType, so the cast relies on EditType
            // and this line naming the same class. It is set up here and not by the text box cell,
            // which under Mono puts a plain text box of its own in its place.
            controlDataGridContactTextBox ctl = DataGridView.EditingControl as controlDataGridContactTextBox;
            ctl.EditingControlDataGridView = DataGridView;
            ctl.ApplyCellStyleToEditingControl(dataGridViewCellStyle);
            // The cell value must be a string or null, matching ValueType.
            ctl.Text = (String)this.Value;  
        }

        public override Type EditType {get {return typeof(controlDataGridContactTextBox);}}
        public override Type ValueType {get {return typeof(String);}}
    }
}
