using System;
using System.Collections.Generic;
using MailClient.Collections;
using MailClient.UI.Controls;
using MailClient.UI.Controls.ControlDataGrid;

namespace MailClient.Common.UI.Controls
{
    /// <summary>
    /// A combo box of plain items (shown by their text) over the grid drop-down of ComboBoxEx;
    /// the selected item is the grid's focused row.
    /// </summary>
    public class ComboBoxWithDataGrid : ComboBoxEx
    {
        private readonly BindableList<object> items = new BindableList<object>();

        public ComboBoxWithDataGrid()
        {
            DataGrid.Columns.Add(new DataGridColumn("Item", String.Empty, Width));
            DataGrid.CellNeedText += delegate(object sender, DataGridCellNeedValueEventArgs e)
            {
                e.Value = e.BoundObject == null ? String.Empty : e.BoundObject.ToString();
            };
            SetDataSource(items);
            base.SelectedIndexChanged += delegate(object sender, EventArgs e) { OnSelectedIndexChanged(e); };
        }

        public IList<object> Items
        {
            get { return items; }
        }

        /// <summary>
        /// The index of the selected item, -1 for none.
        /// </summary>
        public int SelectedIndex
        {
            get { return DataGrid.FocusedIndex; }
            set
            {
                DataGrid.FocusedIndex = value;
                Invalidate();
            }
        }

        protected virtual void OnSelectedIndexChanged(EventArgs e)
        {
        }
    }
}
