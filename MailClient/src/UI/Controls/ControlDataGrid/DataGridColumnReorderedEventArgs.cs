/*
 * Event data for a column moved to a new position, holding the column and its display index before
 * the move.
 */
#region Using directives

using MailClient.UI.Controls.ControlDataGrid;
using System;

#endregion

namespace MailClient.UI.Controls.ControlDataGrid
{
    public class DataGridColumnReorderedEventArgs : EventArgs
    {
        private DataGridColumn column;
        private int oldDisplayIndex;

        public DataGridColumn Column {get{return column;}}
        public int OldDisplayIndex {get{return oldDisplayIndex;}}
        /// <summary>
        /// This is read live from the column rather than captured, so it reflects any later
        /// DisplayIndex change; OldDisplayIndex is the only stored position.
        /// </summary>
        public int NewDisplayIndex {get{return column.DisplayIndex;}}

        public DataGridColumnReorderedEventArgs(DataGridColumn column, int oldDisplayIndex)
        {
            this.column = column;
            this.oldDisplayIndex = oldDisplayIndex;
        }
    }
}
