/*
 * Column whose cell template is a DataGridAttendeeCell, so new rows get that cell type in this
 * column.
 */
using System.Windows.Forms;

namespace MailClient.UI.Controls.controlFreebusy
{
    public class DataGridAttendeeColumn : System.Windows.Forms.DataGridViewColumn
    {
        public DataGridAttendeeColumn()
            : base(new DataGridAttendeeCell())
        {
        }
    }
}
