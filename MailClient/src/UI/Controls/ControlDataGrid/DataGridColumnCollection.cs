/*
 * Keeps a grid's columns in a list and keeps every column's Index and DisplayIndexInternal equal
 * to its position in that list as columns are inserted, added or removed. Each change discards the
 * owner's column-header back buffer, sets refreshColumnHeaderBackBuffer so the buffer is rebuilt,
 * and asks the owner to repaint. Add, Clear and Remove also wrap the change in
 * OnColumnsBeforeChange and OnColumnsChanged on the owner. Sort reorders the list by DisplayIndex
 * without renumbering any column.
 */
using System;
using System.Collections.Generic;


namespace MailClient.UI.Controls.ControlDataGrid
{
    public class DataGridColumnCollection : IList<DataGridColumn>
    {
        /// <summary>
        /// The grid that added or inserted columns are attached to, and that is told about every
        /// change.
        /// </summary>
        private ControlDataGrid owner;
        private List<DataGridColumn> columns;

        public DataGridColumnCollection(ControlDataGrid controlDataGrid)
        {
            this.owner = controlDataGrid;
            this.columns = new List<DataGridColumn>();
        }

        #region IList<DataGridColumn> Members

        public int IndexOf(DataGridColumn item)
        {
            return columns.IndexOf(item);
        }

        public void Insert(int index, DataGridColumn item)
        {
            this.columns.Insert(index, item);

            item.OwnerDataGrid = this.owner;

            item.Index = index;
            item.DisplayIndexInternal = index;

            // Columns after the insertion point each move up one slot, so their indices go up by
            // one. Inserting at 1 into [A,B,C] gives A=0, new=1, B=2, C=3.
            for (int i = index + 1; i < this.columns.Count; i++)
            {
                this.columns[i].Index++;
                this.columns[i].DisplayIndexInternal++;
            }

            this.owner.DisposeColumnHeaderBackBuffer();
            this.owner.refreshColumnHeaderBackBuffer = true;

            this.owner.Invalidate();
        }

        public void RemoveAt(int index)
        {

            this.columns.RemoveAt(index);


            // Columns after the removed one each move down one slot, so their indices follow.
            // Removing index 1 from [A,B,C] leaves A=0, C=1.
            for (int i = index; i < this.columns.Count; i++)
            {
                this.columns[i].Index--;
                this.columns[i].DisplayIndexInternal--;
            }

            this.owner.DisposeColumnHeaderBackBuffer();
            this.owner.refreshColumnHeaderBackBuffer = true;

            this.owner.Invalidate();
        }

        public DataGridColumn this[int index]
        {
            get
            {
                // Any index outside 0..Count-1 throws ArgumentOutOfRangeException with a formatted
                // message instead of the list's own exception.
                if (this.columns == null || index < 0 || index >= this.columns.Count)
                {
                    throw new ArgumentOutOfRangeException("index", string.Format(Resources.UI.Controls_base.InvalidArgumentIndex0IsNotValid, index));
                }

                return this.columns[index];
            }
            set
            {
                // A column can't be replaced in place; callers have to use Insert, Add or Remove.
                throw new NotSupportedException();
            }

        }

        /// <summary>
        /// Comparison used by Sort: columns are ordered by ascending DisplayIndex, and equal
        /// display indices compare as 0.
        /// </summary>
        static int compareColumns(DataGridColumn col1, DataGridColumn col2)
        {
            if (col1.DisplayIndex < col2.DisplayIndex)
            {
                return -1;
            }
            else if (col1.DisplayIndex > col2.DisplayIndex)
            {
                return 1;
            }
            else
            {
                return 0;
            }

        }

        internal void Sort()
        {
            // List.Sort isn't stable, so columns that share a DisplayIndex may end up in either
            // order. Index values are left as they were.
            this.columns.Sort(compareColumns);

        }

        #endregion

        #region ICollection<DataGridColumn> Members

        public void Add(DataGridColumn item)
        {
            this.owner.OnColumnsBeforeChange();

            this.columns.Add(item);

            item.OwnerDataGrid = this.owner;

            // The new column is last, so both indices become Count - 1. With two existing columns,
            // the new one gets 2.
            item.Index = this.columns.Count - 1;
            item.DisplayIndexInternal = this.columns.Count - 1;

            // Unlike Insert, Add also resizes the columns to fit and raises the before- and
            // after-change notifications.
            this.owner.ResizeColumnsToFit();

            this.owner.DisposeColumnHeaderBackBuffer();
            this.owner.refreshColumnHeaderBackBuffer = true;

            this.owner.OnColumnsChanged();

            this.owner.InvalidateWithCheck();
        }

        public void Clear()
        {
            this.owner.OnColumnsBeforeChange();

            this.columns.Clear();

            this.owner.DisposeColumnHeaderBackBuffer();
            this.owner.refreshColumnHeaderBackBuffer = true;

            this.owner.OnColumnsChanged();

            this.owner.InvalidateWithCheck();
        }

        public bool Contains(DataGridColumn item)
        {
            return this.columns.Contains(item);
        }

        public void CopyTo(DataGridColumn[] array, int arrayIndex)
        {
            // The array receives new DataGridColumn objects built from each stored column, so the
            // caller never holds the collection's own instances.
            List<DataGridColumn> copy = new List<DataGridColumn>();

            foreach (DataGridColumn column in this.columns)
            {
                copy.Add(new DataGridColumn(column));
            }

            copy.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get
            {
                return this.columns.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public bool Remove(DataGridColumn item)
        {
            this.owner.OnColumnsBeforeChange();

            // The index is read before removal so that later columns can be renumbered from that
            // point. If the item is absent, the result is false and nothing is renumbered, but the
            // owner is still notified and repainted.
            int index = this.columns.IndexOf(item);
            bool result = this.columns.Remove(item);

            if (result)
            {
                for (int i = index; i < this.columns.Count; i++)
                {
                    this.columns[i].Index--;
                    this.columns[i].DisplayIndexInternal--;
                }
            }

            this.owner.DisposeColumnHeaderBackBuffer();
            this.owner.refreshColumnHeaderBackBuffer = true;

            this.owner.OnColumnsChanged();

            this.owner.InvalidateWithCheck();

            return result;
        }

        #endregion

        #region IEnumerable<DataGridColumn> Members

        public IEnumerator<DataGridColumn> GetEnumerator()
        {
            // This enumerates the inner list directly, so adding or removing columns during
            // enumeration throws InvalidOperationException.
            return this.columns.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.columns.GetEnumerator();
        }

        #endregion





    }
}
