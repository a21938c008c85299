/*
 * Event data asking a handler for a data grid cell's background color. The row index, column and
 * bound object are fixed at construction, and the handler writes its answer to the settable Color.
 */
#region Using directives

using MailClient.UI.Controls.ControlDataGrid;
using System;
using System.Drawing;

#endregion

namespace MailClient.UI.Controls.ControlDataGrid
{
    public class DataGridCellNeedBackgroundColorEventArgs : EventArgs
    {
        /// <summary>
        /// Starts as the system window color, so if no handler sets Color that default is used.
        /// </summary>
        private Color color = SystemColors.Window;
        private int rowIndex;
        private object boundObject;
        private DataGridColumn column;

        public int RowIndex {get{return rowIndex;}}
        public DataGridColumn Column {get{return column;}}
        public object BoundObject {get{return boundObject;}}
        public Color Color {get{return color;} set {color = value;}}


        public DataGridCellNeedBackgroundColorEventArgs(int rowIndex, DataGridColumn column, object boundObject)
        {
            this.rowIndex = rowIndex;
            this.column = column;
            this.boundObject = boundObject;
        }
    }
}
