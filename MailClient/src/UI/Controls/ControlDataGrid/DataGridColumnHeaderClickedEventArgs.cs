/*
 * Event data for a click on a column header, carrying the column and the mouse buttons reported
 * with the click.
 */
#region Using directives

using MailClient.UI.Controls.ControlDataGrid;
using System;
using System.Windows.Forms;

#endregion

namespace MailClient.UI.Controls.ControlDataGrid
{
    public class DataGridColumnHeaderClickedEventArgs : EventArgs
    {
        private DataGridColumn column;
        private MouseButtons mouseButtons;

        public DataGridColumn Column {get{return column;}}
		public MouseButtons MouseButtons {get{return mouseButtons;}}

		/// <summary>
		/// Both values are stored as given; neither is checked.
		/// </summary>
		public DataGridColumnHeaderClickedEventArgs(DataGridColumn column, MouseButtons buttons)
        {
            this.column = column;
            mouseButtons = buttons;
        }
    }
}
