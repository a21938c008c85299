/*
 * Describes a change of sort in the data grid by holding the column and SortOrder from before and
 * after it, so handlers can compare the two. All four values come from the constructor and are
 * read-only afterwards.
 */
using System;
using System.Windows.Forms;

namespace MailClient.UI.Controls.ControlDataGrid
{
    public class DataGridSortChangedEventArgs : EventArgs
    {
        private DataGridColumn oldSortColumn;
        public DataGridColumn OldSortColumn
        {
            get { return oldSortColumn; }
        }

        private SortOrder oldSortOrder;
        public SortOrder OldSortOrder
        {
            get { return oldSortOrder; }
        }


        private DataGridColumn newSortColumn;
        public DataGridColumn NewSortColumn
        {
            get { return newSortColumn; }
        }

        private SortOrder newSortOrder;
        public SortOrder NewSortOrder
        {
            get { return newSortOrder; }
        }


        /// <summary>
        /// Arguments come old pair first, then new pair; swapping them would invert what handlers
        /// see.
        /// </summary>
        public DataGridSortChangedEventArgs(DataGridColumn oldSortColumn, SortOrder oldSortOrder, DataGridColumn newSortColumn, SortOrder newSortOrder)
        {
            this.oldSortColumn = oldSortColumn;
            this.oldSortOrder = oldSortOrder;
            this.newSortColumn = newSortColumn;
            this.newSortOrder = newSortOrder;
        }
    }
}
