using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using MailClient.Storage;
using MailClient.Storage.Application;
using MailClient.Storage.Query;
using MailClient.UI.Controls.ControlDataGrid;

namespace MailClient.UI.Controls
{
    /// <summary>
    /// A grid of the items of one kind (tasks, contacts) in a folder. The grid shows a sorted
    /// view of the folder's items that follows every change; a header click sorts by that
    /// column. The columns are the folder's own (ColumnConfig), else the list's defaults; their
    /// widths, order and sorting are kept for the folder when the user changes them. What the columns are, what unbound cells show, what each column sorts by and what
    /// open, select, keys and drag do is the derived list's ItemBehaviour.
    /// </summary>
    public class controlItemList<TItem, TCollection> : UserControl, IUIDispatcher where TItem : class
    {
        /// <summary>
        /// The part of an item list that knows its kind of item.
        /// </summary>
        public abstract class ItemBehaviour
        {
            /// <summary>
            /// The grid column for one column of the configuration.
            /// </summary>
            public abstract DataGridColumn CreateDataGridColumn(ColumnItem columnItem);

            /// <summary>
            /// The boolean property of an item that, when true, draws its row in the list's
            /// HighLightedFontStyle; null for none.
            /// </summary>
            public virtual string GetFontSelectionBindingProperty()
            {
                return null;
            }

            /// <summary>
            /// The text of a cell whose column has no binding (or whose bound value is null).
            /// </summary>
            public virtual string GetCellText(int rowIndex, DataGridColumn column, TItem item)
            {
                return String.Empty;
            }

            /// <summary>
            /// What the folder's items are sorted by when the list is sorted by the column.
            /// </summary>
            public abstract SortField GetSortField(string columnName);

            public virtual void OnOpen(object sender, EventArgs e)
            {
            }

            public virtual void OnSelect(object sender, EventArgs e)
            {
            }

            public virtual void OnKeyDown(object sender, KeyEventArgs e)
            {
            }

            public virtual void OnNeedMasterDetailDataSource(object sender, DataGridNeedMasterDetailDataSourceEventArgs e)
            {
            }

            public virtual void OnSetPropertyError(object sender, DataGridSetPropertyErrorHandlerEventArgs e)
            {
            }

            public virtual void BeginDrag(object sender, DataGridItemDragEventArgs e)
            {
            }
        }

        /// <summary>
        /// Set by the derived list's constructor.
        /// </summary>
        protected ItemBehaviour behaviourHandler;

        /// <summary>
        /// The columns the list starts with; set by the derived list's constructor.
        /// </summary>
        protected ColumnDefaultConfig columnDefaultConfig;

        private readonly ControlDataGrid.ControlDataGrid dataGrid;
        private readonly ConcurrentQueue<KeyValuePair<Delegate, object[]>> notificationQueue = new ConcurrentQueue<KeyValuePair<Delegate, object[]>>();
        private int notificationFlag;
        private Folder folder;
        private IItemCollectionView<TItem> view;
        private SortField sortField;
        private FontStyle highLightedFontStyle = FontStyle.Bold;
        private ColumnDefaultConfig shownConfig;
        private bool buildingColumns;

        public controlItemList()
        {
            dataGrid = new ControlDataGrid.ControlDataGrid();
            dataGrid.Dock = DockStyle.Fill;
            dataGrid.Name = "dataGrid";
            dataGrid.MultiSelect = true;
            dataGrid.CellNeedText += dataGrid_CellNeedText;
            dataGrid.SortChanged += dataGrid_SortChanged;
            dataGrid.CellDoubleClicked += delegate(object sender, DataGridCellClickedEventArgs e) { if (behaviourHandler != null) behaviourHandler.OnOpen(this, e); };
            dataGrid.FocusedIndexChanged += delegate(object sender, EventArgs e) { if (behaviourHandler != null) behaviourHandler.OnSelect(this, e); };
            dataGrid.KeyDown += dataGrid_KeyDown;
            dataGrid.NeedMasterDetailDataSource += delegate(object sender, DataGridNeedMasterDetailDataSourceEventArgs e) { if (behaviourHandler != null) behaviourHandler.OnNeedMasterDetailDataSource(this, e); };
            dataGrid.SetPropertyError += delegate(object sender, DataGridSetPropertyErrorHandlerEventArgs e) { if (behaviourHandler != null) behaviourHandler.OnSetPropertyError(this, e); };
            dataGrid.ColumnResized += delegate { saveColumns(); };
            dataGrid.ColumnReordered += delegate { saveColumns(); };
            dataGrid.ItemDrag += delegate(object sender, DataGridItemDragEventArgs e) { if (behaviourHandler != null) behaviourHandler.BeginDrag(this, e); };
            // Drops land on the grid; the list's own drag handlers get them.
            dataGrid.DragEnter += delegate(object sender, DragEventArgs e) { OnDragEnter(e); };
            dataGrid.DragOver += delegate(object sender, DragEventArgs e) { OnDragOver(e); };
            dataGrid.DragLeave += delegate(object sender, EventArgs e) { OnDragLeave(e); };
            dataGrid.DragDrop += delegate(object sender, DragEventArgs e) { OnDragDrop(e); };
            this.Controls.Add(dataGrid);
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ControlDataGrid.ControlDataGrid DataGrid
        {
            get { return dataGrid; }
        }

        /// <summary>
        /// The folder whose items are listed; null empties the list.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual Folder Folder
        {
            get { return folder; }
            set
            {
                folder = value;
                if (folder != null && columnDefaultConfig != null)
                {
                    ColumnDefaultConfig folderConfig = ColumnConfig.Load(folder.ColumnConfigId, columnDefaultConfig.Kind);
                    if (folderConfig != null)
                    {
                        buildColumns(folderConfig);
                    }
                }
                ensureColumns();
                refreshView();
            }
        }

        /// <summary>
        /// The focused item, or null.
        /// </summary>
        [Browsable(false)]
        public TItem CurrentItem
        {
            get { return dataGrid.FocusedItem as TItem; }
        }

        [Browsable(false)]
        public IEnumerable<TItem> SelectedItems
        {
            get
            {
                foreach (object item in dataGrid.SelectedItems)
                {
                    TItem typed = item as TItem;
                    if (typed != null)
                    {
                        yield return typed;
                    }
                }
            }
        }

        [Browsable(false)]
        public int SelectedItemsCount
        {
            get { return (int)dataGrid.SelectedItemsCount; }
        }

        /// <summary>
        /// Whether the focused item is one of the selected ones; commands then act on the whole
        /// selection, otherwise on the focused item alone.
        /// </summary>
        [Browsable(false)]
        public bool IsFocusedItemSelected
        {
            get { return dataGrid.IsFocusedItemSelected; }
        }

        [DefaultValue(false)]
        public bool Editable
        {
            get { return dataGrid.Editable; }
            set { dataGrid.Editable = value; }
        }

        public bool ShowGrid
        {
            get { return dataGrid.ShowGrid; }
            set { dataGrid.ShowGrid = value; }
        }

        /// <summary>
        /// The font style of the rows whose ItemBehaviour.GetFontSelectionBindingProperty is
        /// true (completed tasks are struck out).
        /// </summary>
        [DefaultValue(FontStyle.Bold)]
        public FontStyle HighLightedFontStyle
        {
            get { return highLightedFontStyle; }
            set
            {
                highLightedFontStyle = value;
                dataGrid.HighlightedFontStyle = value;
            }
        }

        public ContextMenuStrip NoDataContextMenuStrip
        {
            get { return dataGrid.NoDataContextMenuStrip; }
            set { dataGrid.NoDataContextMenuStrip = value; }
        }

        public override ContextMenuStrip ContextMenuStrip
        {
            get { return dataGrid.ContextMenuStrip; }
            set { dataGrid.ContextMenuStrip = value; }
        }

        public bool CacheVisibleItems
        {
            get { return dataGrid.CacheVisibleItems; }
            set { dataGrid.CacheVisibleItems = value; }
        }

        public bool AutomaticallyResizeColumnsToFit
        {
            get { return dataGrid.AutomaticallyResizeColumnsToFit; }
            set { dataGrid.AutomaticallyResizeColumnsToFit = value; }
        }

        public override bool AllowDrop
        {
            get { return base.AllowDrop; }
            set
            {
                base.AllowDrop = value;
                dataGrid.AllowDrop = value;
            }
        }

        public void BeginUpdate()
        {
            dataGrid.BeginUpdate();
        }

        public void EndUpdate()
        {
            dataGrid.EndUpdate();
        }

        protected override void OnLoad(EventArgs e)
        {
            ensureColumns();
            base.OnLoad(e);
        }

        /// <summary>
        /// Builds the default columns when the list has none yet.
        /// </summary>
        private void ensureColumns()
        {
            if (dataGrid.Columns.Count == 0 && columnDefaultConfig != null)
            {
                buildColumns(columnDefaultConfig);
            }
        }

        /// <summary>
        /// Replaces the grid's columns by the configuration's and sorts by its sort column.
        /// </summary>
        private void buildColumns(ColumnDefaultConfig config)
        {
            if (behaviourHandler == null || config == shownConfig)
            {
                return;
            }
            shownConfig = config;
            buildingColumns = true;

            string fontProperty = behaviourHandler.GetFontSelectionBindingProperty();
            if (fontProperty != null)
            {
                dataGrid.BindingFontSelectionProperty = fontProperty;
                dataGrid.UseBindingFontSelection = true;
            }
            dataGrid.HighlightedFontStyle = highLightedFontStyle;

            DataGridColumn sortColumn = null;
            dataGrid.BeginUpdate();
            dataGrid.SortColumn = null;
            dataGrid.Columns.Clear();
            foreach (ColumnItem columnItem in config.Columns)
            {
                DataGridColumn column = behaviourHandler.CreateDataGridColumn(columnItem);
                dataGrid.Columns.Add(column);
                if (columnItem.Name == config.SortColumn)
                {
                    sortColumn = column;
                }
            }
            dataGrid.EndUpdate();

            if (sortColumn != null)
            {
                // Setting the sort column raises SortChanged, which sets the sort field.
                dataGrid.SortColumn = sortColumn;
                if (config.Sort == ColumnSort.SortDescending)
                {
                    dataGrid.SortOrder = SortOrder.Descending;
                }
            }
            buildingColumns = false;
        }

        /// <summary>
        /// Keeps the shown columns, their widths and the sorting as the folder's configuration.
        /// </summary>
        private void saveColumns()
        {
            if (buildingColumns || folder == null || columnDefaultConfig == null || folder.ColumnConfigId == 0)
            {
                return;
            }

            DataGridColumn[] ordered = new DataGridColumn[dataGrid.Columns.Count];
            dataGrid.Columns.CopyTo(ordered, 0);
            Array.Sort(ordered, delegate(DataGridColumn x, DataGridColumn y) { return x.DisplayIndex.CompareTo(y.DisplayIndex); });
            List<ColumnItem> columns = new List<ColumnItem>();
            foreach (DataGridColumn column in ordered)
            {
                columns.Add(new ColumnItem(column.Name, column.Text, column.Width));
            }
            DataGridColumn sortColumn = dataGrid.SortColumn;
            shownConfig = new ColumnDefaultConfig(columnDefaultConfig.Kind, columns, sortColumn == null ? null : sortColumn.Name,
                dataGrid.SortOrder == SortOrder.Descending ? ColumnSort.SortDescending : ColumnSort.SortAscending);
            ColumnConfig.Save(folder.ColumnConfigId, columnDefaultConfig.Kind, shownConfig);
        }

        private void dataGrid_SortChanged(object sender, DataGridSortChangedEventArgs e)
        {
            if (behaviourHandler == null || e.NewSortColumn == null)
            {
                return;
            }

            SortField field = behaviourHandler.GetSortField(e.NewSortColumn.Name);
            if (e.NewSortOrder == SortOrder.Descending)
            {
                field = field.ReverseDirection();
            }
            sortField = field;
            refreshView();
            saveColumns();
        }

        /// <summary>
        /// Shows a new view of the folder's items in the current sort order, in place of the
        /// one before.
        /// </summary>
        private void refreshView()
        {
            IItemCollectionView<TItem> oldView = view;
            if (folder != null && behaviourHandler != null)
            {
                SortField field = sortField ?? behaviourHandler.GetSortField(null);
                view = folder.CreateView<TItem>(this, field);
                dataGrid.SetDataSource(view);
            }
            else
            {
                view = null;
                dataGrid.SetDataSource<TItem>(null);
            }
            if (oldView != null)
            {
                oldView.Dispose();
            }
        }

        private void dataGrid_CellNeedText(object sender, DataGridCellNeedValueEventArgs e)
        {
            TItem item = e.BoundObject as TItem;
            if (behaviourHandler != null && item != null)
            {
                e.Value = behaviourHandler.GetCellText(e.RowIndex, e.Column, item);
            }
        }

        private void dataGrid_KeyDown(object sender, KeyEventArgs e)
        {
            if (behaviourHandler == null)
            {
                return;
            }

            if (e.KeyCode == Keys.Enter)
            {
                behaviourHandler.OnOpen(this, e);
                e.Handled = true;
            }
            else
            {
                behaviourHandler.OnKeyDown(this, e);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && view != null)
            {
                view.Dispose();
                view = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Runs the view's change notifications queued by Dispatch, on the UI thread, in one pass.
        /// </summary>
        private void processNotifications()
        {
            KeyValuePair<Delegate, object[]> notification;
            Interlocked.Exchange(ref notificationFlag, 0);
            while (notificationQueue.TryDequeue(out notification))
            {
                notification.Key.DynamicInvoke(notification.Value);
            }
        }

        void IUIDispatcher.Dispatch(Delegate methodDelegate, params object[] parameters)
        {
            notificationQueue.Enqueue(new KeyValuePair<Delegate, object[]>(methodDelegate, parameters));
            // The view dispatches only from other threads, so the handle exists; one BeginInvoke
            // drains a whole burst.
            if (Interlocked.CompareExchange(ref notificationFlag, 1, 0) == 0 && IsHandleCreated && !IsDisposed)
            {
                BeginInvoke(new MethodInvoker(processNotifications));
            }
        }

        bool IUIDispatcher.CheckAccess()
        {
            return !InvokeRequired;
        }
    }
}
