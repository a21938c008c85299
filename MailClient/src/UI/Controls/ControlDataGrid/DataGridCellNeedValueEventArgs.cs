using System;

namespace MailClient.UI.Controls.ControlDataGrid
{
    /// <summary>
    /// Asks the grid's owner for the text or image of a cell that has no binding; the handler
    /// sets Value.
    /// </summary>
    public class DataGridCellNeedValueEventArgs : EventArgs
    {
        private int rowIndex;
        private DataGridColumn column;
        private object boundObject;
        private object value;

        public DataGridCellNeedValueEventArgs(int rowIndex, DataGridColumn column, object boundObject)
        {
            this.rowIndex = rowIndex;
            this.column = column;
            this.boundObject = boundObject;
        }

        /// <summary>
        /// The row of the cell, -1 when not known.
        /// </summary>
        public int RowIndex
        {
            get { return rowIndex; }
        }

        public DataGridColumn Column
        {
            get { return column; }
        }

        /// <summary>
        /// The item of the row.
        /// </summary>
        public object BoundObject
        {
            get { return boundObject; }
        }

        public object Value
        {
            get { return value; }
            set { this.value = value; }
        }
    }
}
