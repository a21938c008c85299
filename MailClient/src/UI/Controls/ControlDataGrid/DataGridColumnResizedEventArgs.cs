/*
 * Event data naming the data grid column that was resized; the column is set by the constructor
 * and exposed read-only.
 */
using System;

namespace MailClient.UI.Controls.ControlDataGrid
{
    public class DataGridColumnResizedEventArgs : EventArgs
    {
        private DataGridColumn column;

        public DataGridColumn Column
        {
            get
            {
                return this.column;
            }
        }

        public DataGridColumnResizedEventArgs(DataGridColumn column)
        {
            this.column = column;
        }
    }
}
