using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

using MailClient;
using MailClient.Collections;
using static MailClient.UI.Controls.ComboBoxControl;
using WinApi;
using MailClient.Services.Application;
using MailClient.Resources.UI;

namespace MailClient.UI.Controls.ControlDataGrid
{
    /// <summary>
    /// Provides a customizable data grid that can display, add, and remove records
    /// from a data source.
    /// </summary>
    public class ControlDataGrid : UserControl
    {
        /// <summary>
        /// When true, the next drawColumnHeaders call repaints every header into
        /// bitmapColumnHeaderBackBuffer before copying it to the screen, and that call clears the
        /// flag again. Anything that changes how a header looks (sort state, header colors, column
        /// widths, the pressed state, scrollbar visibility, multiline mode) sets it. It is
        /// internal, so other types in the assembly can also ask for a header repaint.
        /// </summary>
        internal bool refreshColumnHeaderBackBuffer = true;

        /// <summary>
        /// Text-alignment values passed to Win32.SetTextAlign in DrawCellWithWinAPI. For centered
        /// and right alignment the x given to ExtTextOut becomes the reference point (the middle or
        /// the right edge of the cell), and TA_LEFT is set back afterwards so later left-aligned
        /// output on the same device context again starts at rect.X.
        /// </summary>
        private const uint TA_LEFT = 0;
        private const uint TA_RIGHT = 2;
        private const uint TA_CENTER = 6;

        /// <summary>
        /// Default and lower bound for minimumColumnWidth. Interactive resizing in performMouseMove
        /// and the fit-to-width logic in OnResize clamp widths to that field, so through those
        /// paths a column does not shrink below this many pixels.
        /// </summary>
        private const int MIN_COLUMN_WIDTH = 10;
        /// <summary>
        /// Chooses which child control createEditControl builds: a borderless TextBox for text, a
        /// SelectableLabel for read-only text, a DateTimePicker, a NumericUpDownEx for Int32
        /// values, or a ComboBoxEx whose drop-down hosts another ControlDataGrid for master-detail
        /// columns.
        /// </summary>
        private enum EditControlType { Text, ReadOnlyText, DateTime, Number, MasterDetail };
        /// <summary>
        /// Mode stored in currentOperation. Browsing is the resting state; ColumnResizing runs from
        /// a left press on a header border to the left release; ColumnReordering starts once a
        /// pressed header is dragged past the system drag size; CellSelected means a cell of the
        /// focused row is the current cell; CellEditing means editControl is shown over that cell
        /// and has to be committed with saveCurrentlyEditedValue before focus, rows, columns or the
        /// data source change.
        /// </summary>
        private enum DataGridOperation { Browsing, ColumnResizing, ColumnReordering, CellSelected, CellEditing };
        /// <summary>
        /// Style combined with Font to build fontHighlight, the font used for rows whose bound
        /// highlight property is true.
        /// </summary>
        private FontStyle highlightedFontStyle = FontStyle.Bold;

        /// <summary>
        /// Minimum width used by column resizing and fitting; exposed read-only through
        /// MinimumColumnWidth.
        /// </summary>
        private int minimumColumnWidth = MIN_COLUMN_WIDTH;
        private bool multiSelect = true;
        private bool useSorting = true;
        private bool automaticallyResizeColumnsToFit = false;
        /// <summary>
        /// This class never reorders the data source: it records the sort column and order, raises
        /// SortChanged and draws the arrow in the sort column's header, so reordering the rows is
        /// left to SortChanged handlers.
        /// </summary>
        private DataGridColumn sortColumn;
        private SortOrder sortOrder;
        /// <summary>
        /// Half-width in pixels of the grip around each column's right border: a pointer within
        /// this many pixels either side of the border gets the resize cursor in performMouseMove,
        /// and a press there starts a resize in OnMouseDown.
        /// </summary>
        private int columnResizeTolerance = 3;
        /// <summary>
        /// Column positions in this group are DisplayIndex values, -1 meaning none.
        /// columnIndexBeingResized is the column whose right border is dragged,
        /// columnIndexBeingClicked the pressed header (reset on release in single-line mode), and
        /// columnIndexBeingSelected the column of the current cell in CellSelected and CellEditing.
        /// </summary>
        private int columnIndexBeingResized = -1;
        private int columnIndexBeingClicked = -1;
        private int columnIndexBeingSelected = -1;
        /// <summary>
        /// Top row and pixel offset of the previous paint. When reuseScrollingRowsGraphics is set
        /// by wheel or key scrolling, drawCells copies the rows that stay on screen from their old
        /// place to their new one with BitBlt instead of drawing them again; OnPaint clears the
        /// flag after every paint.
        /// </summary>
        private int lastPaintingStartRowIndex = -1;
        private int lastPaintingVerticalOffset = 0;
        private bool reuseScrollingRowsGraphics = false;
        /// <summary>
        /// Last key combination handled by Up, Down or PageUp in ProcessDialogKey, modifiers
        /// included. A repeated Shift+arrow equal to it grows or shrinks the range by one row; a
        /// different value means the range is rebuilt from selectionMark. OnMouseDown resets it to
        /// None.
        /// </summary>
        private Keys lastKeyDownData;
        /// <summary>
        /// The single in-place edit control, null before the first edit. createEditControl
        /// detaches, removes and disposes the previous instance before creating a new one, so at
        /// most one exists as a child at a time.
        /// </summary>
        private Control editControl;
        /// <summary>
        /// Set in OnMouseDown when the press already ran handleMouseClick, and in OnDoubleClick, so
        /// OnMouseUp does not apply the same click again on release.
        /// </summary>
        private bool mouseClickAlreadyHandled = false;
        private Font lastUsedFont;
        /// <summary>
        /// Bound items drawn while cacheVisibleItems is on. drawRowToGraphics adds each drawn item
        /// once, keyboard scrolling removes the item that just left the view, and large jumps clear
        /// the list; SetDataSource and a Reset replace it with an empty list.
        /// </summary>
        private List<object> listCachedItems;
        /// <summary>
        /// Anchor row for Shift range selection, -1 when there is none. Plain clicks and plain key
        /// moves set it to the new focused row, setSelectionRange selects every row between it and
        /// the target, and collection changes clamp it to the last row.
        /// </summary>
        private int selectionMark = -1;
        private bool useBindingFontSelection = false;
        private bool useBindingFontColorSelection = false;
        private bool ownerDraw = false;
        /// <summary>
        /// Names of the item properties that give each row's highlight flag (a bool) and text color
        /// (a Color); refreshDataBindingProperties turns them into the PropertyInfo fields below.
        /// </summary>
        private string bindingFontSelectionProperty;
        private string bindingFontColorSelectionProperty;
        /// <summary>
        /// Resolved from dataSourceItemType by name. Null when the feature is off or the name is
        /// not a direct public property of that type, such as a dotted path; the color lookup then
        /// falls back to walking the path with getPropertyValue.
        /// </summary>
        private PropertyInfo bindingFontSelectionPropertyInfo;
        private PropertyInfo bindingFontColorSelectionPropertyInfo;
        /// <summary>
        /// Set by ResizeColumnsToFit when it is called inside BeginUpdate/EndUpdate; the outermost
        /// EndUpdate then performs the fit once.
        /// </summary>
        private bool resizeColumnsNeeded = false;
        /// <summary>
        /// Cursor in effect before the header border turned it into SizeWE, restored when the
        /// pointer leaves the border area.
        /// </summary>
        private Cursor cursorBeforeResizing = Cursors.Default;
        private bool useLetterLookup = false;
        /// <summary>
        /// When true, the next drawRowToGraphics call re-resolves the column and font PropertyInfo
        /// objects against dataSourceItemType before any value is read. It is set when the source,
        /// its item type or a binding property name changes.
        /// </summary>
        private bool refreshDataBindingInfos = false;
        private Font fontHighlight;
        /// <summary>
        /// Lock shared by SetDataSource and the drawing section of OnPaint, so swapping the data
        /// source and painting do not interleave.
        /// </summary>
        private object instanceLocker;
        private bool editControlsCreated = false;
        /// <summary>
        /// Letters typed less than one second apart accumulate here, lowercased; lastLetterLookup
        /// is the time of the last letter, and a longer pause starts a new string.
        /// </summary>
        private string letterLookupString = string.Empty;
        private DateTime lastLetterLookup = DateTime.MinValue;

        /// <summary>
        /// Detaches itemCollectionView_CollectionChanged from the bound list. SetDataSource sets it
        /// with the source captured, calls it before binding another source, and sets it to null
        /// when unbinding.
        /// </summary>
        private MethodInvoker unregisterDataSource;
        /// <summary>
        /// Element type of the bound list, used by refreshDataBindingProperties to look up
        /// PropertyInfo objects by name.
        /// </summary>
        private Type dataSourceItemType;
        /// <summary>
        /// Non-generic wrapper around the bound IBindableList; every row index in this class is an
        /// index into it.
        /// </summary>
        private IList dataSource;

        /// <summary>
        /// Padding inside each cell: drawRowToGraphics fills these margins with the row background
        /// and draws text, images and edit controls inside them. columnHeaderSpacing plays the same
        /// role for header client bounds.
        /// </summary>
        public Padding cellSpacing;
        private bool editable;
        public Padding columnHeaderSpacing;
        /// <summary>
        /// Image of the whole header row, ContentWidth pixels wide, drawn when flagged and then
        /// copied every paint at -horizontalOffset. It is disposed when its width can change
        /// (resize, column resize, vertical scrollbar hiding), so drawColumnHeaders allocates it
        /// again at the current width.
        /// </summary>
        private Bitmap bitmapColumnHeaderBackBuffer = null;
        /// <summary>
        /// Image of the single header being dragged, drawn semi-transparent at the pointer during
        /// reordering.
        /// </summary>
        private Bitmap bitmapColumnBeingReorderedBuffer = null;
        private ContextMenuStrip normalContextMenuStrip;
        private ContextMenuStrip noDataContextMenuStrip;
        private ContextMenuStrip columnHeaderContextMenuStrip;
        /// <summary>
        /// Pixels by which the rows are shifted up past the whole-row position vScrollBar.Value:
        /// row r starts at ShownColumnHeaderHeight + (r - Value) * CurrentRowHeight -
        /// verticalLineOffset. ScrollContent changes it for pixel scrolling, and row-based
        /// scrolling resets it to 0. A negative value makes drawCells also paint part of the row
        /// above Value.
        /// </summary>
        private int verticalLineOffset = 0;
        /// <summary>
        /// When true the grid behaves like a drop-down list: arrow, page and Home/End keys and
        /// mouse movement move hoveredIndex instead of focusedIndex and the selection, and rows are
        /// highlighted by hover instead of by selection.
        /// </summary>
        private bool hoverSelection = false;
        private bool useDoubleBuffering;
        /// <summary>
        /// Off-screen buffer the size of the control, allocated in OnResize while
        /// useDoubleBuffering is true and disposed on every resize, when double buffering is
        /// switched and on disposal. When it exists, OnPaint draws into it and then renders it to
        /// the screen.
        /// </summary>
        private BufferedGraphics bufferedGraphics;
        private SolidBrush brushBackColor;
        private SolidBrush brushOddBackColor;
        /// <summary>
        /// Selected and unfocused-selected row brushes. Each is a SolidBrush when its two colors
        /// are equal and a vertical LinearGradientBrush spanning one row otherwise. The brush type
        /// decides the text path in drawRowToGraphics: solid brushes go through DrawCellWithWinAPI,
        /// other brushes through DrawCellManually.
        /// </summary>
        private Brush brushSelectedItem;
        private Brush brushDisabledItem;
        /// <summary>
        /// Transform of a gradient brush built for a row at the top of the body; drawCells clones
        /// it and shifts it by -verticalLineOffset each paint so the gradient follows partly
        /// scrolled rows.
        /// </summary>
        private Matrix matrixRowElementary;
        /// <summary>
        /// Three-pixel line marking where a dragged header would be inserted.
        /// </summary>
        private Pen penHintLine;
        private Pen penGrid;
        /// <summary>
        /// Location and buttons of the last mouse press. Resize, drag and reorder distances,
        /// double-click hit testing and the tolerance for no-data clicks are all measured from
        /// lastClickLocation.
        /// </summary>
        private Point lastClickLocation;
        private Point lastMousePosition;
        private MouseButtons lastMouseButtonsClicked;
        /// <summary>
        /// Time of the last mouse release on the grid; editControl_Click treats a click within the
        /// system double-click time after it as a double click.
        /// </summary>
        private DateTime lastClickTime = DateTime.MinValue;
        private bool cacheVisibleItems = false;
        /// <summary>
        /// Nesting depth of BeginUpdate; drawing and InvalidateWithCheck are suppressed while it is
        /// above zero, and the outermost EndUpdate repaints.
        /// </summary>
        private int beginUpdateCounter = 0;
        private bool showFocusRectangle = true;
        /// <summary>
        /// With autoHeight on, proceedAutoHeight sets Height to the header plus
        /// min(maxAutoHeightRows, RowCount) rows, so the control grows with its items up to that
        /// many rows.
        /// </summary>
        private bool autoHeight = false;
        private int maxAutoHeightRows = 5;

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Vertical scrollbar whose Value is the index of the top row, Maximum is RowCount - 1 and
        /// LargeChange is the number of whole rows that fit; refreshVScrollbar keeps these in
        /// range.
        /// </summary>
        private UnselectableScrollbar vScrollBar;
        /// <summary>
        /// Horizontal scrollbar counted in whole columns, not pixels: Value is the number of
        /// leading columns scrolled out, and horizontalOffset converts that to pixels.
        /// </summary>
        private HScrollBar hScrollBar;
        /// <summary>
        /// Sort-column chooser shown when the multiline header is clicked; openMultilineContextMenu
        /// refills it every time.
        /// </summary>
        private ContextMenuStrip contextMenuStripMultilineSortColumns;

        #region EventHandlers

        /// <summary>
        /// Backing delegates for the public events below; the grid raises each one by calling the
        /// field after a null check.
        /// </summary>
        private EventHandler<DrawDataGridColumnHeaderEventArgs> drawColumnHeader;
        private EventHandler<DrawDataGridCellEventArgs> drawCell;
        private EventHandler<DataGridColumnHeaderClickedEventArgs> columnHeaderClicked;
        private EventHandler<DataGridColumnReorderedEventArgs> columnReordered;
        private EventHandler<DataGridColumnResizedEventArgs> columnResized;
        private EventHandler<EventArgs> focusedIndexChanged;
        private EventHandler<EventArgs> selectedIndicesChanged;
        private EventHandler<DataGridSortChangedEventArgs> sortChanged;
        private EventHandler<DataGridCellClickedEventArgs> cellClicked;
        private EventHandler<DataGridCellClickedEventArgs> cellDoubleClicked;
        private EventHandler<DataGridNoDataLocationClickedEventArgs> noDataLocationClicked;
        private EventHandler<DataGridCellNeedValueEventArgs> cellNeedText;
        private EventHandler<DataGridCellNeedValueEventArgs> cellNeedImage;
        private EventHandler<DataGridOwnerDrawRowEventArgs> drawRow;
        private EventHandler<DataGridItemDragEventArgs> itemDrag;
        private EventHandler<DataGridCollectionChangedEventArgs> collectionChanged;
        private EventHandler<DataGridRefreshMultilineContentPositionsEventArgs> refreshMultilineContentPosition;
        private EventHandler<DataGridNeedMasterDetailDataSourceEventArgs> needMasterDetailDataSource;
        private EventHandler<DataGridMasterDetailComboOwnerDrawEventArgs> masterDetailComboOwnerDraw;
        private EventHandler<DataGridSetPropertyErrorHandlerEventArgs> setPropertyError;
        private EventHandler<DataGridCellNeedBackgroundColorEventArgs> cellNeedBackgroundColor;

        #endregion

        #region Properties

        /// <summary>
        /// Unscaled heights; DisplaySettingsManager.Instance.Scale converts them to pixels wherever
        /// rows or headers are measured, so these fields keep their design values.
        /// </summary>
        private Int32 rowHeight;
        private Int32 columnHeaderHeight;
        private Boolean showColumnHeader;
        private Int32 rowCount;
        private Boolean hideSelection;
        private DataGridColumnCollection columns;
        /// <summary>
        /// Copy of the columns ordered by compareColumnsByMultilineOrder, line first and then
        /// horizontal position; multiline drawing and hit testing walk this list so columns sharing
        /// a line are laid out together.
        /// </summary>
        private List<DataGridColumn> columnsSortedForMultilineMode;
        /// <summary>
        /// Selected rows as indices into the data source; its CollectionChanged is forwarded as
        /// SelectedIndicesChanged.
        /// </summary>
        private DataGridSelectedIndicesCollection selectedIndices;
        /// <summary>
        /// Row with the keyboard focus, -1 when none. hoveredIndex is the row under the pointer or
        /// keyboard in hover mode, -1 when none.
        /// </summary>
        private Int32 focusedIndex;
        private Int32 hoveredIndex;
        /// <summary>
        /// When true, rows added near the bottom of the view scroll into view (see the Add case of
        /// itemCollectionView_CollectionChanged).
        /// </summary>
        private Boolean scrollDownWithNewItems;
        private Boolean multiLine;
        /// <summary>
        /// Multiline layout settings in unscaled pixels: margins around and between lines, lines
        /// per row and the height of each line. Together they give CurrentRowHeight in multiline
        /// mode.
        /// </summary>
        private Int32 multilineVerticalMargin;
        private Int32 multilineHorizontalMargin;
        private Int32 multilineMaxNumberOfLines;
        private Int32 multilineLineHeight;
        /// <summary>
        /// Grid lines are drawn with penGrid, which exists while showGrid is true or after
        /// GridColor has been set.
        /// </summary>
        private Boolean showGrid;
        private Color oddItemBackColor;
        [DefaultValue(false)]
        private Boolean useOddItemBackColor;
        /// <summary>
        /// Top and bottom colors for the gradient brushes; equal colors give a solid brush instead.
        /// </summary>
        private Color selectedItemBackColor1;
        private Color selectedItemBackColor2;
        private Color disabledItemBackColor1;
        private Color disabledItemBackColor2;
        private Color headerBackColor1;
        private Color headerBackColor2;
        private Color focusRectangleColor;
        private Color gridColor;
        /// <summary>
        /// Background for items in a many-to-many master-detail drop-down that are already in the
        /// edited cell's collection.
        /// </summary>
        private Color mnComboSelectedItemColor;
        private Color selectedItemForeColor;
        private Color headerForeColor;
        /// <summary>
        /// In multiline mode, draws a two-tone separator line under every row.
        /// </summary>
        private Boolean showGridInMultilineMode;
        /// <summary>
        /// When false, the current cell in the focused row is drawn without selection colors so it
        /// stands out; when true the whole row keeps the highlight.
        /// </summary>
        private Boolean fullRowSelect;

        public Int32 RowHeight
        {
            get
            {
                return rowHeight;
            }
            // Row height changes how many rows fit, so scroll ranges are recomputed, and gradient
            // brushes are rebuilt because they span exactly one row.
            set
            {
                rowHeight = value;
                refreshScrollbars();
                refreshBrushes();
            }
        }

        public Int32 ColumnHeaderHeight
        {
            get
            {
                return columnHeaderHeight;
            }
            set
            {
                // Header height changes the space left for rows, so the scroll ranges are
                // recomputed.
                columnHeaderHeight = value;
                refreshScrollbars();
            }
        }

        #region Height calculation
        /// <summary>
        /// Pixel height of one row. In multiline mode it covers all lines plus a margin above,
        /// between and below them: 2 lines of height 17 with margin 2 at 100% scale give 17 * 2 + 2
        /// * 3 = 40. Otherwise it is the scaled rowHeight. Most row arithmetic in this class
        /// divides by this value.
        /// </summary>
        public int CurrentRowHeight
        {
            get
            {
                if (multiLine)
                {
                    return DisplaySettingsManager.Instance.Scale(multilineLineHeight) * multilineMaxNumberOfLines
                        + DisplaySettingsManager.Instance.Scale(multilineVerticalMargin) * (multilineMaxNumberOfLines + 1);
                }
                else
                {
                    return DisplaySettingsManager.Instance.Scale(rowHeight);
                }
            }
        }
        /// <summary>
        /// Pixel height the header takes, 0 when it is hidden, so all body coordinates start at
        /// this y.
        /// </summary>
        private int ShownColumnHeaderHeight
        {
            get
            {
                return showColumnHeader ? DisplaySettingsManager.Instance.Scale(columnHeaderHeight) : 0;
            }
        }

        #endregion

        public Boolean ShowColumnHeader
        {
            get
            {
                return showColumnHeader;
            }
            set
            {
                // Hiding or showing the header changes the body height and therefore the vertical
                // scroll range.
                showColumnHeader = value;
                refreshScrollbars();
            }
        }

        public Int32 RowCount
        {
            get
            {
                return rowCount;
            }
            // Set by the data source code on binding and Reset. With autoHeight on, the control is
            // resized first so the scroll ranges are computed for the new height.
            set
            {
                rowCount = value;
                if (autoHeight)
                {
                    proceedAutoHeight();
                }
                refreshScrollbars();
            }
        }

        public Boolean HideSelection
        {
            get
            {
                return hideSelection;
            }
            set
            {
                // Only a real change repaints.
                if (hideSelection != value)
                {
                    hideSelection = value;
                    InvalidateWithCheck();
                }
            }
        }

        /// <summary>
        /// Gets the collection containing all used columns.
        /// </summary>
        public DataGridColumnCollection Columns
        {
            get
            {
                return columns;
            }
        }

        public Boolean AutomaticallyResizeColumnsToFit
        {
            get
            {
                return automaticallyResizeColumnsToFit;
            }
            set
            {
                // Switching on fits the columns at once only while visible; otherwise
                // OnVisibleChanged fits them when the control appears.
                if (automaticallyResizeColumnsToFit != value)
                {
                    automaticallyResizeColumnsToFit = value;
                    if (Visible)
                    {
                        ResizeColumnsToFit();
                    }
                }
            }
        }

        public DataGridColumn SortColumn
        {
            get
            {
                return sortColumn;
            }
            // A null value clears the sort; a column outside this grid's collection throws.
            // Choosing a different column starts in ascending order, raises SortChanged with the
            // previous and new column and order, and marks the header for repaint so the arrow
            // moves. Setting the current column again changes nothing.
            set
            {
                if (columns == null || (value != null && !columns.Contains(value)))
                {
                    throw new ArgumentOutOfRangeException("SortColumn", String.Format(MailClient.Resources.UI.Controls_base.InvalidArgumentColumn0IsNotValid, value.Name));
                }

                if (value != sortColumn)
                {
                    DataGridColumn oldSortColumn = sortColumn;
                    SortOrder oldSortOrder = sortOrder;

                    sortColumn = value;
                    sortOrder = SortOrder.Ascending;

                    if (sortChanged != null)
                    {
                        sortChanged(this, new DataGridSortChangedEventArgs(oldSortColumn, oldSortOrder, sortColumn, sortOrder));
                    }

                    refreshColumnHeaderBackBuffer = true;

                    InvalidateWithCheck();
                }
            }
        }

        /// <summary>
        /// Display position of the sort column, -1 when no column is sorted.
        /// </summary>
        public Int32 SortColumnIndex
        {
            get
            {
                if (sortColumn == null)
                {
                    return -1;
                }

                return sortColumn.DisplayIndex;
            }
        }

        public SortOrder SortOrder
        {
            get
            {
                return sortOrder;
            }
            // Raises SortChanged and repaints even when the order is unchanged; the column in the
            // event arguments is the same before and after.
            set
            {
                SortOrder oldSortOrder = sortOrder;
                sortOrder = value;

                if (sortChanged != null)
                {
                    sortChanged(this, new DataGridSortChangedEventArgs(sortColumn, oldSortOrder, sortColumn, sortOrder));
                }

                refreshColumnHeaderBackBuffer = true;
                InvalidateWithCheck();
            }
        }

        /// <summary>
        /// Gets or sets a flag determining whether specified property of items in the data source defines the font (highlight) of the items.
        /// </summary>
        public Boolean UseBindingFontSelection
        {
            get
            {
                return useBindingFontSelection;
            }
            set
            {
                // Read by refreshDataBindingProperties: the highlight PropertyInfo is resolved
                // only while this is true, and getFontForBoundObject consults that PropertyInfo.
                useBindingFontSelection = value;
            }
        }

        /// <summary>
        /// Gets or sets a flag determining whether specified property of items in the data source defines the font color of the items.
        /// </summary>
        public Boolean UseBindingFontColorSelection
        {
            get
            {
                return useBindingFontColorSelection;
            }
            set
            {
                // Switches whether row text color comes from the bound property, then repaints.
                useBindingFontColorSelection = value;
                InvalidateWithCheck();
            }
        }

        /// <summary>
        /// Gets or sets the style to be used when drawing highlighted items.
        /// </summary>
        public FontStyle HighlightedFontStyle
        {
            get
            {
                return highlightedFontStyle;
            }
            // Rebuilds the highlight font from the current Font with the new style; the Font
            // override does the same when the base font changes.
            set
            {
                highlightedFontStyle = value;
                fontHighlight = new Font(Font, highlightedFontStyle);
            }
        }

        /// <summary>
        /// Gets or sets a flag determining whether grid should be in owner-drawn mode or not.
        /// </summary>
        public Boolean OwnerDraw
        {
            get
            {
                return ownerDraw;
            }
            set
            {
                if (ownerDraw != value)
                {
                    ownerDraw = value;
                    InvalidateWithCheck();
                }
            }
        }

        public String BindingFontSelectionProperty
        {
            get
            {
                return bindingFontSelectionProperty;
            }
            // Null is ignored, so it cannot reset the name; an empty string switches the feature
            // off and any other name switches it on. In both cases refreshDataBindingInfos is set,
            // so the PropertyInfo is resolved again at the next row draw.
            set
            {
                if (value != bindingFontSelectionProperty && value != null)
                {
                    bindingFontSelectionProperty = value;
                    UseBindingFontSelection = !String.IsNullOrEmpty(value);
                    refreshDataBindingInfos = true;
                    InvalidateWithCheck();
                }
            }
        }

        public String BindingFontColorSelectionProperty
        {
            get
            {
                return bindingFontColorSelectionProperty;
            }
            set
            {
                // Same rules as BindingFontSelectionProperty, except that the flag field is
                // written directly and no repaint is requested.
                if (value != bindingFontColorSelectionProperty && value != null)
                {
                    bindingFontColorSelectionProperty = value;
                    useBindingFontColorSelection = !String.IsNullOrEmpty(value);
                    refreshDataBindingInfos = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets a flag that indicates whether the letter lookup should be enabled or not.
        /// The letter lookup makes jump to item which text begins with pressed letter.
        /// By default, the letter lookup is disabled.
        /// </summary>
        public Boolean UseLetterLookup
        {
            get
            {
                return useLetterLookup;
            }
            set
            {
                // Consumed by OnKeyPress; typed letters start a search only when they are not
                // opening the current cell for editing.
                useLetterLookup = value;
            }
        }

        /// <summary>
        /// Gets or sets the amount of space between cell items. By default, the vertical value is 1px and horizontal value is 4px.
        /// </summary>
        public Padding CellSpacing
        {
            get
            {
                return cellSpacing;
            }
            set
            {
                // A struct copy; the new spacing applies from the next paint and the next edit
                // control placement.
                cellSpacing = value;
            }
        }

        /// <summary>
        /// Gets or sets a flag that indicates whether the data grid can be edited using Edit controls or not.
        /// By default, the data grid is not editable.
        /// </summary>
        public Boolean Editable
        {
            get
            {
                return editable;
            }
            set
            {
                // Checked by handleMouseClick and OnKeyPress before any edit control is created.
                editable = value;
            }
        }

        /// <summary>
        /// Gets or sets amount of space between column header items. By default, the vertical value is 1px and horizontal value is 4px.
        /// </summary>
        public Padding ColumnHeaderSpacing
        {
            get
            {
                return columnHeaderSpacing;
            }
            set
            {
                columnHeaderSpacing = value;
            }
        }

        /// <summary>
        /// Gets or sets the shortcut menu associated with a control when it contains data.
        /// </summary>
        public override ContextMenuStrip ContextMenuStrip
        {
            get
            {
                return normalContextMenuStrip;
            }
            // Stored in a private field instead of the base property. The grid shows it itself:
            // handleMouseClick on a right click over a row, and OnKeyDown on the Apps key or
            // Shift+F10 when a row is focused. Right clicks below the rows use
            // NoDataContextMenuStrip, and right clicks on headers use
            // ColumnHeaderContextMenuStrip.
            set
            {
                if (normalContextMenuStrip != value)
                {
                    normalContextMenuStrip = value;
                    OnContextMenuStripChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets the shortcut menu associated with a control when it has no data.
        /// </summary>
        [Browsable(true)]
        public ContextMenuStrip NoDataContextMenuStrip
        {
            get
            {
                return noDataContextMenuStrip;
            }
            // Shown by handleMouseClick after a right click below the last row, once
            // NoDataLocationClicked has been raised.
            set
            {
                noDataContextMenuStrip = value;
            }
        }

        /// <summary>
        /// Gets or sets the shortcut menu associated with a column header.
        /// </summary>
        [Browsable(true)]
        public ContextMenuStrip ColumnHeaderContextMenuStrip
        {
            get
            {
                return columnHeaderContextMenuStrip;
            }
            // Shown by OnMouseUp after a right click on a header that moved less than 5 pixels
            // from the press.
            set
            {
                columnHeaderContextMenuStrip = value;
            }
        }

        /// <summary>
        /// Gets or sets a flag that indicates whether the hover selection should be enabled or not.
        /// </summary>
        [Browsable(true)]
        public Boolean HoverSelection
        {
            get
            {
                return hoverSelection;
            }
            // Read by the mouse, keyboard and drawing code on every event; switching it neither
            // moves nor clears the current hover or focus.
            set
            {
                hoverSelection = value;
            }
        }

        [Browsable(true)]
        public Boolean UseDoubleBuffering
        {
            get
            {
                return useDoubleBuffering;
            }
            // Any existing buffer is disposed here; the next OnResize allocates a new one if the
            // flag is true, and until then OnPaint draws straight to the screen.
            set
            {
                useDoubleBuffering = value;
                if (bufferedGraphics != null)
                {
                    bufferedGraphics.Dispose();
                    bufferedGraphics = null;
                }
            }
        }

        [Browsable(true)]
        public Boolean CacheVisibleItems
        {
            get
            {
                return cacheVisibleItems;
            }
            // When true, drawRowToGraphics records every drawn item in listCachedItems.
            set
            {
                cacheVisibleItems = value;
            }
        }

        [Browsable(true)]
        public Boolean ShowFocusRectangle
        {
            get
            {
                return showFocusRectangle;
            }
            // Read by drawRowToGraphics and drawMultiLineRow before they draw the focus rectangle.
            set
            {
                showFocusRectangle = value;
            }
        }

        [Browsable(true)]
        public Boolean AutoHeight
        {
            get
            {
                return autoHeight;
            }
            // Turning it on resizes the control immediately; turning it off keeps the current
            // height.
            set
            {
                autoHeight = value;
                if (value)
                {
                    proceedAutoHeight();
                }
            }
        }

        [Browsable(true)]
        public Int32 MaxAutoHeightRows
        {
            get
            {
                return maxAutoHeightRows;
            }
            // Applied immediately while auto height is on.
            set
            {
                maxAutoHeightRows = value;
                if (autoHeight)
                {
                    proceedAutoHeight();
                }
            }
        }

        #endregion

        /// <summary>
        /// Gets column under specified position relative to control bounds.
        /// </summary>
        /// <param name="p">Position to retrieve column from.</param>
        /// <returns>null if the column was not found.</returns>
        public DataGridColumn GetColumn(Point p)
        {
            // Hit test in control coordinates, horizontal scrolling included. getColumnIndex
            // returns the last column for any x outside the columns and -1 only when there are no
            // columns, so this returns null only for an empty column collection.
            Int32 columnIndex = getColumnIndex(p, true);
            return columnIndex == -1 ? null : columns[columnIndex];
        }

        /// <summary>
        /// Row index under a y coordinate, -1 over the header or below the last row; the x
        /// coordinate is not checked.
        /// </summary>
        public Int32 GetRow(Point p)
        {
            Int32 rowIndex = getRowByY(p.Y);
            return rowIndex;
        }

        /// <summary>
        /// Gets object under specified position relative to control bounds.
        /// </summary>
        /// <param name="p">Position to retrieve object from.</param>
        /// <returns>null if the object was not found.</returns>
        public Object GetItem(Point p)
        {
            // Same hit test as GetRow, returning the bound item from the data source.
            Int32 rowIndex = getRowByY(p.Y);
            return rowIndex == -1 ? null : dataSource[rowIndex];
        }

        #region Events

        /// <summary>
        /// Event raised when column header needs to be drawn. Can be used to redraw column headers.
        /// </summary>
        public event EventHandler<DrawDataGridColumnHeaderEventArgs> DrawColumnHeader
        {
            // Synchronized accessors lock the control instance while the delegate is combined or
            // removed, so two concurrent subscriptions cannot lose each other's handler. Every
            // event below follows this pattern.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                drawColumnHeader += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                drawColumnHeader -= value;
            }
        }

        /// <summary>
        /// Event raised when cell needs to be drawn. Can be used to redraw cells.
        /// </summary>
        public event EventHandler<DrawDataGridCellEventArgs> DrawCell
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                drawCell += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                drawCell -= value;
            }
        }

        /// <summary>
        /// Event raised when column header is clicked.
        /// </summary>
        public event EventHandler<DataGridColumnHeaderClickedEventArgs> ColumnHeaderClicked
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                columnHeaderClicked += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                columnHeaderClicked -= value;
            }
        }

        /// <summary>
        /// Event raised when column is reordered.
        /// </summary>
        public event EventHandler<DataGridColumnReorderedEventArgs> ColumnReordered
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                columnReordered += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                columnReordered -= value;
            }
        }

        /// <summary>
        /// Event raised when column is resized.
        /// </summary>
        public event EventHandler<DataGridColumnResizedEventArgs> ColumnResized
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                columnResized += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                columnResized -= value;
            }
        }

        /// <summary>
        /// Event raised when focused element is changed.
        /// </summary>
        public event EventHandler<EventArgs> FocusedIndexChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                focusedIndexChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                focusedIndexChanged -= value;
            }
        }

        /// <summary>
        /// Event raised when the collection of selected indices is changed.
        /// </summary>
        public event EventHandler<EventArgs> SelectedIndicesChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                selectedIndicesChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                selectedIndicesChanged -= value;
            }
        }

        /// <summary>
        /// Event raised when data grid sort order is changed.
        /// </summary>
        public event EventHandler<DataGridSortChangedEventArgs> SortChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                sortChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                sortChanged -= value;
            }
        }

        /// <summary>
        /// Event raised when grid cell is clicked.
        /// </summary>
        public event EventHandler<DataGridCellClickedEventArgs> CellClicked
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                cellClicked += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                cellClicked -= value;
            }
        }

        /// <summary>
        /// Event raised when item is double-clicked.
        /// </summary>
        public event EventHandler<DataGridCellClickedEventArgs> CellDoubleClicked
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                cellDoubleClicked += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                cellDoubleClicked -= value;
            }
        }

        /// <summary>
        /// Event raised when blank area where no data are displayed is clicked.
        /// </summary>
        public event EventHandler<DataGridNoDataLocationClickedEventArgs> NoDataLocationClicked
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                noDataLocationClicked += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                noDataLocationClicked -= value;
            }
        }

        /// <summary>
        /// Event raised when grid needs text of the specified cell.
        /// </summary>
        public event EventHandler<DataGridCellNeedValueEventArgs> CellNeedText
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                cellNeedText += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                cellNeedText -= value;
            }
        }

        /// <summary>
        /// Event raised when grid needs image of the specified cell.
        /// </summary>
        public event EventHandler<DataGridCellNeedValueEventArgs> CellNeedImage
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                cellNeedImage += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                cellNeedImage -= value;
            }
        }

        /// <summary>
        /// Event raised when grid needs to draw the specified row.
        /// </summary>
        public event EventHandler<DataGridOwnerDrawRowEventArgs> DrawRow
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                drawRow += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                drawRow -= value;
            }
        }

        /// <summary>
        /// Event raised when item is being dragged out.
        /// </summary>
        public event EventHandler<DataGridItemDragEventArgs> ItemDrag
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                itemDrag += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                itemDrag -= value;
            }
        }

        /// <summary>
        /// Event raised when the data source collection is changed or instance itself changed.
        /// </summary>
        public event EventHandler<DataGridCollectionChangedEventArgs> CollectionChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                collectionChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                collectionChanged -= value;
            }
        }

        /// <summary>
        /// Event raised when instance needs to refresh multiline content positions.
        /// </summary>
        public event EventHandler<DataGridRefreshMultilineContentPositionsEventArgs> RefreshMultilineContentPosition
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                refreshMultilineContentPosition += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                refreshMultilineContentPosition -= value;
            }
        }

        /// <summary>
        /// Event raised when the combo in master-detail mode is being dropped down.
        /// </summary>
        public event EventHandler<DataGridNeedMasterDetailDataSourceEventArgs> NeedMasterDetailDataSource
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                needMasterDetailDataSource += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                needMasterDetailDataSource -= value;
            }
        }

        /// <summary>
        /// Event raised when the combo in master-detail mode is being drawn and its ComboOwnerDraw property is set to MasterDetail.
        /// </summary>
        public event EventHandler<DataGridMasterDetailComboOwnerDrawEventArgs> MasterDetailComboOwnerDraw
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                masterDetailComboOwnerDraw += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                masterDetailComboOwnerDraw -= value;
            }
        }

        /// <summary>
        /// Event raised when the error at setting property of an object happened.
        /// </summary>
        public event EventHandler<DataGridSetPropertyErrorHandlerEventArgs> SetPropertyError
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                setPropertyError += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                setPropertyError -= value;
            }
        }

        /// <summary>
        /// Event raised when grid needs to set background color of specific cell.
        /// </summary>
        public event EventHandler<DataGridCellNeedBackgroundColorEventArgs> CellNeedBackgroundColor
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                cellNeedBackgroundColor += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                cellNeedBackgroundColor -= value;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets collection containing indices of selected items within the data source.
        /// </summary>
        public DataGridSelectedIndicesCollection SelectedIndices
        {
            // The live collection; its changes raise SelectedIndicesChanged through
            // selectedIndices_CollectionChanged.
            get { return selectedIndices; }
        }

        /// <summary>
        /// Gets number of currently selected items in the data source.
        /// </summary>
        public Int64 SelectedItemsCount
        {
            // Count of the selected index collection.
            get { return selectedIndices.Count; }
        }

        /// <summary>
        /// Gets or sets enumeration of selected items in the data source.
        /// This operation can be slow if you select/set a lot of items in
        /// the data source.
        /// </summary>
        public IEnumerable<Object> SelectedItems
        {
            get
            {
                // Lazy: each item is looked up in the data source as the enumeration proceeds, in
                // the order the index collection yields indices.
                foreach (Int32 index in selectedIndices)
                {
                    yield return dataSource[index];
                }
            }
            set
            {
                // Replaces the selection. Each item is located with IndexOf, a linear search, so
                // setting m items over n rows costs about m * n comparisons; items not in the
                // source are skipped. Focus and the anchor row stay as they were.
                selectedIndices.BeginUpdate();
                selectedIndices.Clear();

                Int32 index;
                foreach (Object component in value)
                {
                    index = dataSource.IndexOf(component);
                    if (index >= 0)
                    {
                        selectedIndices.Add(index);
                    }
                }

                selectedIndices.EndUpdate();
            }
        }

        /// <summary>
        /// Gets or sets index of focused item.
        /// </summary>
        public Int32 FocusedIndex
        {
            get
            {
                return focusedIndex;
            }
            set
            {
                // When the value is accepted, focus moves without touching the selection or
                // scrolling, selectionMark follows so the next Shift range starts here, and
                // FocusedIndexChanged is raised.
                if (focusedIndex < RowCount)
                {
                    focusedIndex = value;
                    selectionMark = focusedIndex;
                    InvalidateWithCheck();

                    if (focusedIndexChanged != null)
                    {
                        focusedIndexChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets currently hovered index.
        /// </summary>
        public Int32 HoveredIndex
        {
            get
            {
                return hoveredIndex;
            }
            set
            {
                // Also scrolls the row into view; -1 only clears the hover.
                hoveredIndex = value;
                EnsureVisible(hoveredIndex);
                InvalidateWithCheck();
            }
        }

        /// <summary>
        /// Gets or sets value of focused item in the data source.
        /// </summary>
        public Object FocusedItem
        {
            get
            {
                // Null when nothing is focused or the index is past the last row.
                if (focusedIndex != -1 && focusedIndex < RowCount)
                {
                    return dataSource[focusedIndex];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // Looks the item up with IndexOf; a null or missing item clears focus and anchor
                // to -1. FocusedIndexChanged is raised in both cases.
                if (value != null)
                {
                    Int32 index = dataSource.IndexOf(value);
                    if (index != -1)
                    {
                        focusedIndex = index;
                        selectionMark = index;
                        Invalidate();

                        if (focusedIndexChanged != null)
                        {
                            focusedIndexChanged(this, EventArgs.Empty);
                        }

                        return;
                    }
                }

                focusedIndex = -1;
                selectionMark = -1;
                Invalidate();

                if (focusedIndexChanged != null)
                {
                    focusedIndexChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets one value indicating whether the grid scrolling downwards when the new items are added or not.
        /// </summary>
        public Boolean ScrollDownWithNewItems
        {
            get
            {
                return scrollDownWithNewItems;
            }
            set
            {
                scrollDownWithNewItems = value;
            }
        }

        /// <summary>
        /// Gets value indicating whether focused item is also selected or not.
        /// </summary>
        public Boolean IsFocusedItemSelected
        {
            get
            {
                // True when focusedIndex is in the selection; false when nothing is focused.
                return selectedIndices.Contains(focusedIndex);
            }
        }

        /// <summary>
        /// Gets or sets value of hovered item in the data source.
        /// </summary>
        public Object HoveredItem
        {
            get
            {
                if (hoveredIndex != -1 && hoveredIndex < RowCount)
                {
                    return dataSource[hoveredIndex];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // Finds the first row whose item Equals the value, scanning from the top; no match
                // or null sets -1. Unlike the HoveredIndex setter, it does not scroll.
                if (value != null)
                {
                    for (int i = 0; i < dataSource.Count; i++)
                    {
                        if (dataSource[i].Equals(value))
                        {
                            hoveredIndex = i;
                            Invalidate();
                            return;
                        }
                    }
                    hoveredIndex = -1;
                }
                else
                {
                    hoveredIndex = -1;
                }
                Invalidate();
            }
        }

        /// <summary>
        /// Gets minimum column width including column header item width.
        /// </summary>
        public Int32 MinimumColumnWidth
        {
            get
            {
                return minimumColumnWidth;
            }
        }

        /// <summary>
        /// Gets or sets boolean value indicating whether multiselection is enabled or not.
        /// </summary>
        public Boolean MultiSelect
        {
            get
            {
                return multiSelect;
            }
            set
            {
                multiSelect = value;
                // Changing the mode keeps at most one selected row: if the focused row was
                // selected it is selected again after the clear, otherwise the selection ends up
                // empty.
                if (SelectedIndices.Count > 0)
                {
                    Boolean focusSelected = selectedIndices.Contains(focusedIndex);
                    clearSelectedIndicesAndTagDirtyRows();
                    if (focusSelected)
                    {
                        SelectedIndices.Add(focusedIndex);
                    }
                    InvalidateWithCheck();
                }
            }
        }

        /// <summary>
        /// Gets or sets boolean value indicating whether multiline mode of column headers should be used or not.
        /// </summary>
        public bool MultiLine
        {
            get
            {
                return multiLine;
            }
            set
            {
                if (multiLine != value)
                {
                    // Order matters: RefreshMultilineContentPosition handlers receive the content
                    // width and scaled margins first, so positions they assign are in place when
                    // the columns are re-sorted by them; scroll ranges and brushes then follow the
                    // new row height.
                    multiLine = value;
                    refreshColumnHeaderBackBuffer = true;
                    if (refreshMultilineContentPosition != null)
                    {
                        refreshMultilineContentPosition(this, new DataGridRefreshMultilineContentPositionsEventArgs(ContentWidth, DisplaySettingsManager.Instance.Scale(multilineHorizontalMargin), DisplaySettingsManager.Instance.Scale(multilineVerticalMargin), multilineMaxNumberOfLines, DisplaySettingsManager.Instance.Scale(multilineLineHeight)));
                    }
                    resortColumnForMultilineMode();
                    refreshScrollbars();
                    refreshBrushes();
                    InvalidateWithCheck();
                }
            }
        }

        /// <summary>
        /// Gets or sets boolean value indicating whether sorting by single or multiple column headers should be used or not.
        /// </summary>
        public bool UseSorting
        {
            get
            {
                return useSorting;
            }
            set
            {
                // Only controls whether a header click changes the sort; the current sort column
                // is kept.
                useSorting = value;
                Invalidate();
            }
        }

        private void resortColumnForMultilineMode()
        {
            // Rebuilds the sorted copy used by multiline layout from the current columns; columns
            // without a content position come first.
            columnsSortedForMultilineMode = new List<DataGridColumn>(columns);
            columnsSortedForMultilineMode.Sort(compareColumnsByMultilineOrder);
        }

        /// <summary>
        /// Gets or sets vertical margin between lines of multiline grid in multiline mode.
        /// </summary>
        public Int32 MultilineVerticalMargin
        {
            get
            {
                return multilineVerticalMargin;
            }
            set
            {
                if (multilineVerticalMargin != value)
                {
                    // Applied at once in multiline mode; in single-line mode the value is only
                    // stored and takes effect when MultiLine is switched on.
                    multilineVerticalMargin = value;
                    if (MultiLine)
                    {
                        if (refreshMultilineContentPosition != null)
                        {
                            refreshMultilineContentPosition(this, new DataGridRefreshMultilineContentPositionsEventArgs(ContentWidth, DisplaySettingsManager.Instance.Scale(multilineHorizontalMargin), DisplaySettingsManager.Instance.Scale(multilineVerticalMargin), multilineMaxNumberOfLines, DisplaySettingsManager.Instance.Scale(multilineLineHeight)));
                        }
                        resortColumnForMultilineMode();
                        refreshBrushes();
                        InvalidateWithCheck();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets horizontal margin between lines of multiline grid in multiline mode.
        /// </summary>
        public Int32 MultilineHorizontalMargin
        {
            get
            {
                return multilineHorizontalMargin;
            }
            set
            {
                if (multilineHorizontalMargin != value)
                {
                    // The horizontal margin affects content positions only, not row height, so
                    // scroll ranges and brushes are left alone.
                    multilineHorizontalMargin = value;
                    if (MultiLine)
                    {
                        if (refreshMultilineContentPosition != null)
                        {
                            refreshMultilineContentPosition(this, new DataGridRefreshMultilineContentPositionsEventArgs(ContentWidth, DisplaySettingsManager.Instance.Scale(multilineHorizontalMargin), DisplaySettingsManager.Instance.Scale(multilineVerticalMargin), multilineMaxNumberOfLines, DisplaySettingsManager.Instance.Scale(multilineLineHeight)));
                        }
                        resortColumnForMultilineMode();
                        InvalidateWithCheck();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets maximum number of lines of single row of multiline grid in multiline mode.
        /// </summary>
        public Int32 MultilineMaxNumberOfLines
        {
            get
            {
                return multilineMaxNumberOfLines;
            }
            set
            {
                if (multilineMaxNumberOfLines != value)
                {
                    // The line count changes CurrentRowHeight, so scroll ranges and the row-high
                    // gradient brushes are recomputed too.
                    multilineMaxNumberOfLines = value;
                    if (MultiLine)
                    {
                        if (refreshMultilineContentPosition != null)
                        {
                            refreshMultilineContentPosition(this, new DataGridRefreshMultilineContentPositionsEventArgs(ContentWidth, DisplaySettingsManager.Instance.Scale(multilineHorizontalMargin), DisplaySettingsManager.Instance.Scale(multilineVerticalMargin), multilineMaxNumberOfLines, DisplaySettingsManager.Instance.Scale(multilineLineHeight)));
                        }
                        resortColumnForMultilineMode();
                        refreshScrollbars();
                        refreshBrushes();
                        InvalidateWithCheck();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets line height of multiline grid in multiline mode.
        /// </summary>
        public Int32 MultilineLineHeight
        {
            get
            {
                return multilineLineHeight;
            }
            set
            {
                if (multilineLineHeight != value)
                {
                    // The line height changes CurrentRowHeight; brushes are rebuilt, but scroll
                    // ranges are not recomputed here.
                    multilineLineHeight = value;
                    if (MultiLine)
                    {
                        if (refreshMultilineContentPosition != null)
                        {
                            refreshMultilineContentPosition(this, new DataGridRefreshMultilineContentPositionsEventArgs(ContentWidth, DisplaySettingsManager.Instance.Scale(multilineHorizontalMargin), DisplaySettingsManager.Instance.Scale(multilineVerticalMargin), multilineMaxNumberOfLines, DisplaySettingsManager.Instance.Scale(multilineLineHeight)));
                        }
                        resortColumnForMultilineMode();
                        refreshBrushes();
                        InvalidateWithCheck();
                    }
                }
            }
        }

        /// <summary>
        /// Forces the instance to recalculate multiline content positions and then draw the instance.
        /// </summary>
        public void ForceMultilineContentPositionRefresh()
        {
            // Raises the position event and re-sorts the columns; no repaint is requested here.
            if (MultiLine)
            {
                if (refreshMultilineContentPosition != null)
                {
                    refreshMultilineContentPosition(this, new DataGridRefreshMultilineContentPositionsEventArgs(ContentWidth, DisplaySettingsManager.Instance.Scale(multilineHorizontalMargin), DisplaySettingsManager.Instance.Scale(multilineVerticalMargin), multilineMaxNumberOfLines, DisplaySettingsManager.Instance.Scale(multilineLineHeight)));
                }
                resortColumnForMultilineMode();
            }
        }

        /// <summary>
        /// Gets height of upper hidden part of content. It is used by modified scroll-bar to get proper ticks position.
        /// </summary>
        /// <returns>Height of the upper hidden part of content.</returns>
        public Int32 TopScrollableSpace
        {
            get
            {
                // Pixels of content above the view: whole hidden rows plus the partial offset. For
                // example Value 3, row height 17 and offset 5 give 3 * 17 + 5 = 56.
                if (vScrollBar.Visible)
                {
                    return vScrollBar.Value * CurrentRowHeight + verticalLineOffset;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Gets height of bottom hidden part of content. It is used by modified scroll-bar to get proper ticks/thumb position.
        /// </summary>
        /// <returns>Height of the bottom hidden part of content.</returns>
        public Int32 BottomScrollableSpace
        {
            get
            {
                // Pixels of content below the view: all rows from the first visible one to the
                // end, minus the offset and the visible body height. For example 100 rows, first
                // visible row 10, row height 17, offset 0 and a 300-pixel body give 90 * 17 - 300
                // = 1230.
                if (vScrollBar.Visible)
                {
                    Int32 firstRow = getRowByY(0);
                    Int32 i = (RowCount - firstRow) * CurrentRowHeight - VerticalOffset;
                    Int32 n = i - cellSpaceHeight;
                    return n;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Gets or sets one value determining whether grid lines are shown or not.
        /// </summary>
        public Boolean ShowGrid
        {
            get
            {
                return showGrid;
            }
            set
            {
                if (showGrid != value)
                {
                    showGrid = value;
                    // Switching grid lines on creates a dotted pen, switching them off disposes
                    // it.
                    if (value)
                    {
                        if (penGrid != null)
                        {
                            penGrid.Dispose();
                        }
                        penGrid = new Pen(gridColor);
                        penGrid.DashStyle = DashStyle.Dot;
                    }
                    else
                    {
                        penGrid.Dispose();
                        penGrid = null;
                    }
                    InvalidateWithCheck();
                }
            }
        }

        /// <summary>
        /// Gets or sets a odd item background color (second color of stripped ancestor rows, if enabled).
        /// </summary>
        [DefaultValue(typeof(Color), "ControlLight")]
        public Color OddItemBackColor
        {
            get
            {
                return oddItemBackColor;
            }
            set
            {
                // Replaces the odd-row brush, disposing the old one.
                oddItemBackColor = value;
                if (brushOddBackColor != null)
                {
                    brushOddBackColor.Dispose();
                }
                brushOddBackColor = new SolidBrush(value);
                InvalidateWithCheck();
            }
        }

        /// <summary>
        /// Gets or sets a flag determining whether the odd and even rows will be colored by two different colors or not.
        /// </summary>
        public Boolean UseOddItemBackColor
        {
            get
            {
                return useOddItemBackColor;
            }
            set
            {
                // Recreates the odd-row brush only when one already exists; OddItemBackColor is
                // what creates it first.
                useOddItemBackColor = value;
                if (brushOddBackColor != null)
                {
                    brushOddBackColor = new SolidBrush(oddItemBackColor);
                }
                InvalidateWithCheck();
            }
        }

        /// <summary>
        /// Gets or sets top selected item background color.
        /// </summary>
        [DefaultValue(typeof(Color), "Highlight")]
        public Color SelectedItemBackColor1
        {
            get
            {
                return selectedItemBackColor1;
            }
            set
            {
                // Equal top and bottom colors give a solid brush, so selected text uses the
                // ExtTextOut path; different colors give a vertical gradient over one row at the
                // top of the body, whose transform is kept in matrixRowElementary for drawCells to
                // shift on each paint.
                if (selectedItemBackColor1 != value)
                {
                    selectedItemBackColor1 = value;
                    if (selectedItemBackColor1 == selectedItemBackColor2)
                    {
                        brushSelectedItem = new SolidBrush(selectedItemBackColor1);
                    }
                    else
                    {
                        brushSelectedItem = new LinearGradientBrush(new Rectangle(0, ShownColumnHeaderHeight, 100, CurrentRowHeight), selectedItemBackColor1, selectedItemBackColor2, LinearGradientMode.Vertical);
                        matrixRowElementary = ((LinearGradientBrush)brushSelectedItem).Transform;
                    }
                    InvalidateWithCheck();
                }
            }
        }

        /// <summary>
        /// Gets or sets bottom selected item background color.
        /// </summary>
        [DefaultValue(typeof(Color), "Highlight")]
        public Color SelectedItemBackColor2
        {
            get
            {
                return selectedItemBackColor2;
            }
            set
            {
                // Same rule as SelectedItemBackColor1, for the bottom color.
                if (selectedItemBackColor2 != value)
                {
                    selectedItemBackColor2 = value;
                    if (selectedItemBackColor1 == selectedItemBackColor2)
                    {
                        brushSelectedItem = new SolidBrush(selectedItemBackColor1);
                    }
                    else
                    {
                        brushSelectedItem = new LinearGradientBrush(new Rectangle(0, ShownColumnHeaderHeight, 100, CurrentRowHeight), selectedItemBackColor1, selectedItemBackColor2, LinearGradientMode.Vertical);
                        matrixRowElementary = ((LinearGradientBrush)brushSelectedItem).Transform;
                    }
                    InvalidateWithCheck();
                }
            }
        }

        /// <summary>
        /// Gets or sets selected item background color.
        /// </summary>
        [DefaultValue(typeof(Color), "Highlight")]
        public Color SelectedItemBackColor
        {
            get
            {
                return selectedItemBackColor1;
            }
            set
            {
                if (selectedItemBackColor1 != value)
                {
                    // The SelectedItemBackColor2 setter runs before selectedItemBackColor1 is
                    // assigned, so it may build a gradient from the old top color; the next line
                    // replaces it with a solid brush.
                    selectedItemBackColor1 = SelectedItemBackColor2 = value;
                    brushSelectedItem = new SolidBrush(selectedItemBackColor1);
                    InvalidateWithCheck();
                }
            }
        }

        /// <summary>
        /// Gets or sets top disabled selected item background color.
        /// </summary>
        [DefaultValue(typeof(Color), "Control")]
        public Color DisabledItemBackColor1
        {
            get
            {
                return disabledItemBackColor1;
            }
            set
            {
                if (disabledItemBackColor1 != value)
                {
                    // Disabled colors are used for selected rows while the grid lacks focus; the
                    // same solid-or-gradient rule applies.
                    disabledItemBackColor1 = value;
                    if (disabledItemBackColor1 == disabledItemBackColor2)
                    {
                        brushDisabledItem = new SolidBrush(disabledItemBackColor1);
                    }
                    else
                    {
                        brushDisabledItem = new LinearGradientBrush(new Rectangle(0, ShownColumnHeaderHeight, 100, CurrentRowHeight), disabledItemBackColor1, disabledItemBackColor2, LinearGradientMode.Vertical);
                        matrixRowElementary = ((LinearGradientBrush)brushDisabledItem).Transform;
                    }
                    InvalidateWithCheck();
                }
            }
        }

        /// <summary>
        /// Gets or sets bottom disabled selected item background color.
        /// </summary>
        [DefaultValue(typeof(Color), "Control")]
        public Color DisabledItemBackColor2
        {
            get
            {
                return disabledItemBackColor2;
            }
            set
            {
                if (disabledItemBackColor2 != value)
                {
                    disabledItemBackColor2 = value;
                    if (disabledItemBackColor1 == disabledItemBackColor2)
                    {
                        brushDisabledItem = new SolidBrush(disabledItemBackColor1);
                    }
                    else
                    {
                        brushDisabledItem = new LinearGradientBrush(new Rectangle(0, ShownColumnHeaderHeight, 100, CurrentRowHeight), disabledItemBackColor1, disabledItemBackColor2, LinearGradientMode.Vertical);
                        matrixRowElementary = ((LinearGradientBrush)brushDisabledItem).Transform;
                    }
                    InvalidateWithCheck();
                }
            }
        }

        /// <summary>
        /// Gets or sets disabled selected item background color.
        /// </summary>
        [DefaultValue(typeof(Color), "Control")]
        public Color DisabledItemBackColor
        {
            get
            {
                return disabledItemBackColor1;
            }
            set
            {
                if (disabledItemBackColor1 != value)
                {
                    // Writes both disabled colors through the fields and uses a solid brush.
                    disabledItemBackColor1 = disabledItemBackColor2 = value;
                    brushDisabledItem = new SolidBrush(disabledItemBackColor1);
                    InvalidateWithCheck();
                }
            }
        }

        /// <summary>
        /// Gets or sets top column header background color.
        /// </summary>
        [DefaultValue(typeof(Color), "ControlLight")]
        public Color HeaderBackColor1
        {
            get
            {
                return headerBackColor1;
            }
            set
            {
                if (headerBackColor1 != value)
                {
                    // Header colors live in the cached header bitmap, so it is marked for repaint.
                    headerBackColor1 = value;
                    refreshColumnHeaderBackBuffer = true;
                    InvalidateWithCheck();
                }
            }
        }

        /// <summary>
        /// Gets or sets bottom column header background color.
        /// </summary>
        [DefaultValue(typeof(Color), "ControlLightLight")]
        public Color HeaderBackColor2
        {
            get
            {
                return headerBackColor2;
            }
            set
            {
                if (headerBackColor2 != value)
                {
                    headerBackColor2 = value;
                    refreshColumnHeaderBackBuffer = true;
                    InvalidateWithCheck();
                }
            }
        }

        /// <summary>
        /// Gets or sets color of focus rectangle.
        /// </summary>
        [DefaultValue(typeof(Color), "Highlight")]
        public Color FocusRectangleColor
        {
            get
            {
                return focusRectangleColor;
            }
            set
            {
                if (focusRectangleColor != value)
                {
                    // Used by both single-line and multiline focus rectangles.
                    focusRectangleColor = value;
                    InvalidateWithCheck();
                }
            }
        }

        /// <summary>
        /// Gets or sets color of grid lines.
        /// </summary>
        [DefaultValue(typeof(Color), "241, 241, 241")]
        public Color GridColor
        {
            get
            {
                return gridColor;
            }
            set
            {
                if (gridColor != value)
                {
                    // Replaces the grid pen even while grid lines are off; this pen is solid,
                    // while ShowGrid creates a dotted one.
                    gridColor = value;
                    if (penGrid != null)
                    {
                        penGrid.Dispose();
                    }
                    penGrid = new Pen(gridColor);
                    InvalidateWithCheck();
                }
            }
        }

        [DefaultValue(typeof(Color), "187, 221, 255")]
        public Color MNComboSelectedItemColor
        {
            get
            {
                return mnComboSelectedItemColor;
            }
            set
            {
                if (mnComboSelectedItemColor != value)
                {
                    // Read by MNMasterDetailDataGrid_CellNeedBackgroundColor for the drop-down's
                    // inner grid.
                    mnComboSelectedItemColor = value;
                    InvalidateWithCheck();
                }
            }
        }

        /// <summary>
        /// Gets or sets color of text of selected items.
        /// </summary>
        [DefaultValue(typeof(Color), "HighlightText")]
        public Color SelectedItemForeColor
        {
            get
            {
                return selectedItemForeColor;
            }
            set
            {
                if (selectedItemForeColor != value)
                {
                    // Text color of selected rows while the grid has focus.
                    selectedItemForeColor = value;
                    InvalidateWithCheck();
                }
            }
        }

        /// <summary>
        /// Gets or sets color of text of column header item.
        /// </summary>
        [DefaultValue(typeof(Color), "ControlText")]
        public Color HeaderForeColor
        {
            get
            {
                return headerForeColor;
            }
            set
            {
                if (headerForeColor != value)
                {
                    // Text color of header captions and of the multiline sort caption.
                    headerForeColor = value;
                    InvalidateWithCheck();
                }
            }
        }

        /// <summary>
        /// Gets or sets a flag determining whether the grid should draw grid lines only around the cells or around the multiline rows as well.
        /// </summary>
        public Boolean ShowGridInMultilineMode
        {
            get
            {
                return showGridInMultilineMode;
            }
            set
            {
                // Read by drawMultiLineRow for its row separator.
                showGridInMultilineMode = value;
                InvalidateWithCheck();
            }
        }

        /// <summary>
        /// Gets or sets a flag determining whether the grid should highlight row with focused items only or also the cells in the row that do not have drawBackgroundWhenHighlighted flag set.
        /// </summary>
        public Boolean FullRowSelect
        {
            get
            {
                return fullRowSelect;
            }
            set
            {
                // Read by the highlight test in drawRowToGraphics.
                fullRowSelect = value;
                InvalidateWithCheck();
            }
        }

        #endregion

        #region Public properties and functions

        private int totalChange;

        /// <summary>
        /// Scrolls by a pixel amount, positive meaning down, splitting it into whole rows
        /// (vScrollBar.Value) and a remainder (verticalLineOffset). It relies on
        /// lastVScrollBarValue, lastVScrollBarLargeChange and lastBottomSpaceHeight as captured by
        /// the last OnPaint or call. Returns false only when an upward scroll would pass the top;
        /// the offset is then settled instead of moving.
        /// </summary>
        public Boolean ScrollContent(Int32 pixels)
        {
            totalChange += pixels;

            refreshScrollbars();

            Boolean scrolled;

            if (pixels > 0)
            {
                // Downward: with offset 5, 30 pixels and row height 17 the total is 35, so the top
                // row advances by 35 / 17 = 2 and the offset becomes 35 % 17 = 1.
                Int32 totalOffset = pixels + verticalLineOffset;

                Int32 rows = vScrollBar.Value + totalOffset / CurrentRowHeight;
                // Beyond the last scroll position the bar stops at Maximum and the surplus whole
                // rows stay in the offset, so the content can move further than the bar.
                if (rows >= vScrollBar.Maximum)
                {
                    vScrollBar.Value = vScrollBar.Maximum;
                    verticalLineOffset = (totalOffset % CurrentRowHeight) + ((rows - vScrollBar.Maximum) * CurrentRowHeight);
                }
                else
                {
                    vScrollBar.Value = rows;
                    verticalLineOffset = totalOffset % CurrentRowHeight;
                }
                InvalidateWithCheck();
                scrolled = true;
            }
            else if (pixels < 0)
            {
                // Upward scrolling is allowed only while the distance does not exceed what is
                // hidden above: rows above the top times row height, plus the offset.
                if (-pixels <= lastVScrollBarValue * CurrentRowHeight + verticalLineOffset)
                {
                    Int32 totalOffset = pixels + verticalLineOffset;

                    // The new position lands exactly on a row border, so the offset becomes 0 and
                    // the top row moves up by the whole rows crossed.
                    if ((-totalOffset % CurrentRowHeight) == 0)
                    {
                        verticalLineOffset = 0;
                        if (-totalOffset / CurrentRowHeight == vScrollBar.Value)
                        {
                            vScrollBar.Value -= -totalOffset / CurrentRowHeight;
                        }
                        else
                        {
                            vScrollBar.Value = Math.Min(vScrollBar.Maximum, lastVScrollBarValue - Math.Max(0, -totalOffset / CurrentRowHeight));
                        }
                    }
                    else
                    {
                        // Crossing into the row above: offset 5 and pixels -10 give -5, so the
                        // offset becomes 17 - 5 = 12 and the top row moves up by 5 / 17 + 1 = 1,
                        // leaving the new top row 12 pixels under the header.
                        if (totalOffset <= 0)
                        {
                            verticalLineOffset = CurrentRowHeight - (-totalOffset % CurrentRowHeight);
                            vScrollBar.Value = Math.Min(vScrollBar.Maximum, lastVScrollBarValue - Math.Max(0, -totalOffset / CurrentRowHeight + 1));
                        }
                        else
                        {
                            // Still inside the current top row: only the offset shrinks, for
                            // example 10 - 3 = 7.
                            verticalLineOffset = totalOffset;
                        }
                    }

                    InvalidateWithCheck();
                    scrolled = true;
                }
                else
                {
                    // Cannot scroll further up: at the top, or near the end when every row fits,
                    // the offset is cleared; otherwise it is corrected by how much the bottom
                    // space changed since the last paint, modulo one row.
                    if (((vScrollBar.Maximum - lastVScrollBarValue <= lastVScrollBarLargeChange) && (VisibleRowsCount >= RowCount)) ||
                        vScrollBar.Value == 0)
                    {
                        verticalLineOffset = 0;
                    }
                    else
                    {
                        verticalLineOffset += (lastBottomSpaceHeight - calculateCurrentBottomSpaceSize()) % CurrentRowHeight;
                    }
                    scrolled = false;
                }
            }
            else
            {
                scrolled = true;
            }

            // Remembered here too, since several calls can arrive before a paint refreshes it.
            lastVScrollBarValue = vScrollBar.Value;
            return scrolled;
        }

        /// <summary>
        /// Snapshots written at the start of OnPaint and read by ScrollContent.
        /// </summary>
        private int lastBottomSpaceHeight = 0;
        private int lastVScrollBarValue = 0;
        private int lastVScrollBarLargeChange = 0;

        public IList DataSource
        {
            // The wrapper built by SetDataSource, not the list that was passed in; null when
            // nothing is bound.
            get { return dataSource; }
        }

        /// <summary>
        /// Current interaction mode; see DataGridOperation.
        /// </summary>
        private DataGridOperation currentOperation = DataGridOperation.Browsing;
        /// <summary>
        /// Filled from the column collection when a resize starts and read by performMouseMove as
        /// the widths at the start of the drag.
        /// </summary>
        private DataGridColumn[] columnsBeforeColumnResize;
        /// <summary>
        /// True from a press on the multiline header until its release, which opens the sort menu;
        /// it also gives the header its pressed look.
        /// </summary>
        private bool multilineHeaderBeingClicked;

        /// <summary>
        /// Binds a list, or unbinds with null. Under instanceLocker it commits any open edit while
        /// the old rows are still indexed, detaches from the old list, wraps and subscribes to the
        /// new one, then resets selection, focus, anchor, both scroll positions, the pixel offset
        /// and the item cache, and sets RowCount, which recomputes the scroll ranges. The source
        /// must also implement MailClient.Storage.INotifyCollectionChanged&lt;TItem&gt;, since it
        /// is cast to that interface to subscribe.
        /// </summary>
        public void SetDataSource<TItem>(IBindableList<TItem> source)
        {
            lock (instanceLocker)
            {
                if (currentOperation == DataGridOperation.CellEditing)
                {
                    saveCurrentlyEditedValue();
                }

                if (unregisterDataSource != null)
                {
                    unregisterDataSource();
                }

                if (source != null)
                {
                    // Every row access in the class goes through this non-generic wrapper.
                    dataSource = new NonGenericList<TItem>(source);

                    unregisterDataSource = delegate
                    {
                        ((MailClient.Storage.INotifyCollectionChanged<TItem>)source).CollectionChanged -= itemCollectionView_CollectionChanged<TItem>;
                    };

                    // Disposal unbinds through ControlDataGrid_Disposed.
                    Disposed += ControlDataGrid_Disposed;

                    ((MailClient.Storage.INotifyCollectionChanged<TItem>)source).CollectionChanged += itemCollectionView_CollectionChanged<TItem>;
                }
                else
                {
                    unregisterDataSource = null;
                    dataSource = null;

                    Disposed -= ControlDataGrid_Disposed;
                }

                selectedIndices.Clear();
                focusedIndex = -1;
                selectionMark = -1;
                // Recorded even for a null source; with refreshDataBindingInfos set, PropertyInfo
                // objects are looked up against this type at the next row draw.
                dataSourceItemType = typeof(TItem);
                refreshDataBindingInfos = true;

                // Scroll positions return to the top-left for the new data.
                hScrollBar.Value = 0;
                vScrollBar.Value = 0;
                verticalLineOffset = 0;
                listCachedItems = new List<Object>();

                if (dataSource != null)
                {
                    // The RowCount setter also applies auto height and refreshes the scrollbars.
                    RowCount = dataSource.Count;
                }
                else
                {
                    RowCount = 0;
                }

                Invalidate();
            }
        }

        /// <summary>
        /// Commits the open edit, if any, to the bound item; otherwise does nothing.
        /// </summary>
        public void SaveChanges()
        {
            saveCurrentlyEditedValue();
        }

        #endregion

        #region Private properties and functions

        /// <summary>
        /// Releases the paint buffer and unbinds from the list, so the list's CollectionChanged no
        /// longer calls into this disposed control.
        /// </summary>
        private void ControlDataGrid_Disposed(object sender, EventArgs e)
        {
            if (bufferedGraphics != null)
            {
                bufferedGraphics.Dispose();
                bufferedGraphics = null;
            }

            // The type argument only sets dataSourceItemType; with a null source nothing stays
            // bound.
            SetDataSource<object>(null);
        }

        /// <summary>
        /// Keeps focus, anchor and selection on the same items after the bound list changes.
        /// Indices in e are list positions, and OldItems and NewItems give how many items were
        /// removed and inserted. After Move, Add and Remove it raises FocusedIndexChanged when
        /// focus moved (or on any removal while something is focused) and then CollectionChanged.
        /// </summary>
        private void itemCollectionView_CollectionChanged<TItem>(object sender, MailClient.Storage.NotifyCollectionChangedEventArgs<TItem> e)
        {
            Int32 rowIndexCameToBottom = -1;

            Boolean selectedContainsFocused;

            Int32 oldFocusedIndex = focusedIndex;

            switch (e.Action)
            {
                // Move: indices inside the moved block shift by the move distance; others first
                // close the gap at the old position, then open one at the new position. Moving 2
                // items from index 5 to 1 turns focus 6 into 6 + (1 - 5) = 2 and focus 3 into 3 +
                // 2 = 5.
                case MailClient.Storage.NotifyCollectionChangedAction.Move:
                    BeginUpdate();
                    
                    if (focusedIndex >= e.OldStartingIndex && focusedIndex < e.OldStartingIndex + e.OldItems.Count)
                    {
                        focusedIndex += e.NewStartingIndex - e.OldStartingIndex;
                    }
                    else
                    {
                        if (focusedIndex >= e.OldStartingIndex)
                        {
                            focusedIndex -= e.OldItems.Count;
                        }
                        if (focusedIndex >= e.NewStartingIndex)
                        {
                            focusedIndex += e.NewItems.Count;
                        }
                    }

                    // The selection is rebuilt with the same mapping.
                    List<Int32> selected = new List<int>(selectedIndices.Count);
                    foreach (Int32 oldIndex in selectedIndices)
                    {
                        if (oldIndex >= e.OldStartingIndex && oldIndex < e.OldStartingIndex + e.OldItems.Count)
                        {
                            selected.Add(oldIndex + e.NewStartingIndex - e.OldStartingIndex);
                        }
                        else
                        {
                            Int32 newIndex = oldIndex;
                            if (newIndex >= e.OldStartingIndex)
                            {
                                newIndex -= e.OldItems.Count;
                            }
                            if (newIndex >= e.NewStartingIndex)
                            {
                                newIndex += e.NewItems.Count;
                            }
                            selected.Add(newIndex);
                        }
                    }

                    selectedIndices.Clear();
                    foreach (Int32 index in selected)
                    {
                        selectedIndices.Add(index);
                    }

                    // Clamp in case focus ended past the last row; the anchor follows focus.
                    focusedIndex = Math.Min(focusedIndex, RowCount - 1);
                    selectionMark = focusedIndex;

                    if (currentOperation == DataGridOperation.CellEditing)
                    {
                        saveCurrentlyEditedValue();
                    }

                    EnsureVisible();

                    Invalidate();

                    EndUpdate();

                    break;

                // Replace keeps all indices; the edit is committed and the rows repainted. The
                // early return skips the anchor clamp and both events after the switch.
                case MailClient.Storage.NotifyCollectionChangedAction.Replace:
                    if (currentOperation == DataGridOperation.CellEditing)
                    {
                        saveCurrentlyEditedValue();
                    }
                    
                    Invalidate();
                    return;

                // Reset starts over as SetDataSource does, but keeps the current list and
                // subscription.
                case MailClient.Storage.NotifyCollectionChangedAction.Reset:
                    if (currentOperation == DataGridOperation.CellEditing)
                    {
                        saveCurrentlyEditedValue();
                    }

                    selectedIndices.Clear();
                    focusedIndex = -1;
                    selectionMark = -1;
                    dataSourceItemType = typeof(TItem);
                    refreshDataBindingInfos = true;

                    hScrollBar.Value = 0;
                    vScrollBar.Value = 0;
                    verticalLineOffset = 0;
                    listCachedItems = new List<Object>();

                    if (dataSource != null)
                    {
                        RowCount = dataSource.Count;
                    }
                    else
                    {
                        RowCount = 0;
                    }

                    Invalidate();
                    return;

                // Add and Remove share the remapping below. For Add, rowIndexCameToBottom is the
                // row to scroll to when scrollDownWithNewItems is on.
                case MailClient.Storage.NotifyCollectionChangedAction.Remove:
                case MailClient.Storage.NotifyCollectionChangedAction.Add:
                    if (e.Action == MailClient.Storage.NotifyCollectionChangedAction.Add)
                    {
                        if (RowCount != 0)
                        {
                            // Starts from the last row currently on screen.
                            rowIndexCameToBottom = vScrollBar.Value + VisibleRowsCount - 1;
                            rowIndexCameToBottom = Math.Min(rowIndexCameToBottom, RowCount - 1);
                            // Ascending order with items inserted just after the last visible row:
                            // follow them to the newest one.
                            if (SortOrder == SortOrder.Ascending && rowIndexCameToBottom + 1 == e.NewStartingIndex)
                            {
                                rowIndexCameToBottom = e.NewStartingIndex + e.NewItems.Count - 1;
                            }
                            else if (SortOrder == SortOrder.Descending && vScrollBar.Value == 0 && e.NewStartingIndex == 0)
                            {
                                // Descending order while viewing the top, with items inserted at
                                // the top: stay on row 0.
                                rowIndexCameToBottom = 0;
                            }
                            else if (rowIndexCameToBottom > e.NewStartingIndex + e.NewItems.Count - 1)
                            {
                                // Items inserted before the visible bottom row push it down by
                                // their count.
                                rowIndexCameToBottom += e.NewItems.Count;
                            }
                        }
                        else
                        {
                            // Empty grid: scroll to the last new item.
                            rowIndexCameToBottom = e.NewItems.Count - 1;
                        }
                    }

                    // The focused row leaves the index list now and is put back at its new index
                    // further down, after focus has been remapped.
                    selectedContainsFocused = selectedIndices.Contains(focusedIndex);
                    if (selectedContainsFocused)
                    {
                        selectedIndices.Remove(focusedIndex);
                    }

                    // Remaining selected indices are remapped: rows inside the removed range are
                    // dropped, rows after it move up by the removed count, and rows at or after
                    // the insertion point move down by the inserted count. Removing 3 rows at 10
                    // maps 15 to 12 and drops 11; adding 2 rows at 4 maps 7 to 9.
                    List<Int32> selectedIndicesAfterChange = new List<Int32>();
                    foreach (Int32 index in selectedIndices)
                    {
                        Int32 indexUpdated = index;
                        if (e.OldItems != null)
                        {
                            if (indexUpdated >= e.OldStartingIndex)
                            {
                                if (indexUpdated >= e.OldStartingIndex && indexUpdated < e.OldStartingIndex + e.OldItems.Count)
                                {
                                    continue;
                                }
                                indexUpdated -= e.OldItems.Count;
                            }
                        }
                        if (e.NewItems != null)
                        {
                            if (indexUpdated >= e.NewStartingIndex)
                            {
                                indexUpdated += e.NewItems.Count;
                            }
                        }
                        if (indexUpdated >= 0)
                        {
                            selectedIndicesAfterChange.Add(indexUpdated);
                        }
                    }

                    // In hover mode focus stays as it is. Otherwise focus follows its item, and if
                    // the focused item itself was removed, focus goes to the index where the
                    // removed block started.
                    if (!hoverSelection)
                    {
                        if (e.OldItems != null && focusedIndex >= e.OldStartingIndex)
                        {
                            if (focusedIndex >= e.OldStartingIndex && focusedIndex < e.OldStartingIndex + e.OldItems.Count)
                            {
                                if (e.Action == MailClient.Storage.NotifyCollectionChangedAction.Remove && currentOperation == DataGridOperation.CellEditing)
                                {
                                    // The row being edited is gone, so the edit control is hidden
                                    // without saving.
                                    editControl.Visible = false;
                                    currentOperation = DataGridOperation.CellSelected;
                                }
                                focusedIndex = e.OldStartingIndex;
                            }
                            else
                            {
                                focusedIndex -= e.OldItems.Count;
                            }
                        }
                        if (e.NewItems != null && focusedIndex >= e.NewStartingIndex)
                        {
                            focusedIndex += e.NewItems.Count;
                        }
                    }

                    if (e.OldItems != null)
                    {
                        // The field is updated directly instead of through RowCount, so auto
                        // height and scrollbars are handled once further down, inside BeginUpdate.
                        rowCount -= e.OldItems.Count;
                    }
                    if (e.NewItems != null)
                    {
                        rowCount += e.NewItems.Count;
                    }

                    if (!hoverSelection)
                    {
                        // Clamp after removals at the end; becomes -1 when the list is empty.
                        focusedIndex = Math.Min(focusedIndex, rowCount - 1);
                    }

                    if (focusedIndex != -1)
                    {
                        // The focused row is selected again at its new index if it was selected
                        // before.
                        if (selectedContainsFocused && !selectedIndicesAfterChange.Contains(focusedIndex))
                        {
                            selectedIndicesAfterChange.Add(focusedIndex);
                        }
                    }

                    // Previously selected visible rows are repainted before the remapped selection
                    // is applied.
                    clearSelectedIndicesAndTagDirtyRows();
                    foreach (Int32 index in selectedIndicesAfterChange)
                    {
                        selectedIndices.Add(index);
                    }

                    if (e.Action == MailClient.Storage.NotifyCollectionChangedAction.Add)
                    {
                        // For Add only rows from the insertion point to the bottom of the view
                        // change, so only those are invalidated; Remove repaints everything.
                        for (Int32 i = Math.Max(e.NewStartingIndex, vScrollBar.Value); i <= vScrollBar.Value + VisibleRowsCount; i++)
                        {
                            // Added rows and the rows shifted below them are invalidated while on screen.
                            if (i >= vScrollBar.Value && i <= vScrollBar.Value + VisibleRowsCount)
                            {
                                Invalidate(getRowBounds(i));
                            }
                        }
                    }
                    else
                    {
                        Invalidate();
                    }

                    // Auto height, scrollbars and scrolling to new items run with drawing
                    // suspended; EndUpdateWithoutInvalidate then only performs a deferred column
                    // fit, relying on the invalidations already made.
                    BeginUpdate();

                    if (AutoHeight)
                    {
                        proceedAutoHeight();
                    }

                    refreshScrollbars();

                    if (e.Action == MailClient.Storage.NotifyCollectionChangedAction.Add)
                    {
                        if (scrollDownWithNewItems)
                        {
                            // Scrolls to the row chosen above; either way the whole control is
                            // repainted.
                            if (EnsureVisible(rowIndexCameToBottom) == true)
                            {
                                Invalidate();
                            }
                            else
                            {
                                Invalidate();
                            }
                        }
                    }

                    EndUpdateWithoutInvalidate();

                    break;
            }

            // The anchor may now point past the end.
            if (selectionMark >= rowCount)
            {
                selectionMark = rowCount - 1;
            }
            // Raised on a focus index change, and on any removal while something is focused, since
            // the focused item may now be a different one at the same index.
            if (focusedIndex != oldFocusedIndex || (focusedIndex != -1 && e.Action == MailClient.Storage.NotifyCollectionChangedAction.Remove))
            {
                if (focusedIndexChanged != null)
                {
                    focusedIndexChanged(this, EventArgs.Empty);
                }
            }

            // Reached after Move, Add and Remove; Replace and Reset return earlier and raise
            // neither event.
            if (collectionChanged != null)
            {
                collectionChanged(this, new DataGridCollectionChangedEventArgs(dataSource));
            }
        }

        /// <summary>
        /// Gets number of pixels from the content bounds top to the control area top, that are invisible and will be scrolled under the column headers.
        /// </summary>
        public Int32 VerticalOffset
        {
            get
            {
                // Pixels the rows are shifted up beyond the top row index; see verticalLineOffset.
                return verticalLineOffset;
            }
        }

        /// <summary>
        /// Gets number of pixels from left of the content bounds to the control area left, that are invisible and will be scrolled away.
        /// </summary>
        private Int32 horizontalOffset
        {
            // Converts the column-based horizontal position into pixels. At the end of the range
            // the content is right-aligned so the last column ends at the view's right edge;
            // otherwise it is the summed width of the scrolled-out columns, so Value 2 with widths
            // 100 and 80 gives 180.
            get
            {
                if (!hScrollBar.Visible)
                {
                    return 0;
                }
                else
                {
                    Int32 offset = 0;
                    if (hScrollBar.Value >= (hScrollBar.Maximum - hScrollBar.LargeChange + 1))
                    {
                        offset = ContentWidth - totalAvailableSpace;
                    }
                    else
                    {
                        for (Int32 i = 0; i < hScrollBar.Value; i++)
                        {
                            offset += columns[i].Width;
                        }
                    }
                    return offset;
                }
            }
        }

        /// <summary>
        /// Calculates largest change of horizontal scrollBar.
        /// </summary>
        private Int32 calculateHScrollbarLargeChange()
        {
            // LargeChange such that the largest reachable Value (Maximum - LargeChange + 1, with
            // Maximum equal to the column count) is the number of columns to skip before the rest
            // fits. With five 100-pixel columns and 250 pixels available, three columns must be
            // skipped, index ends at 3, and the result is 5 - 3 + 1 = 3, so Value can reach 3.
            Int32 sum = 0;
            Int32 index = 0;
            while (sum + totalAvailableSpace < ContentWidth && index < columns.Count)
            {
                sum += columns[index].Width;
                index++;
            }
            return columns.Count - index + 1;
        }

        /// <summary>
        /// Gets height of the area where cell items are visible.
        /// </summary>
        private Int32 cellSpaceHeight
        {
            // Body height: control height minus the header and, when shown, the horizontal
            // scrollbar.
            get
            {
                Int32 renderedHScrollbar = hScrollBar.Visible ? hScrollBar.Height : 0;
                return this.Height - ShownColumnHeaderHeight - renderedHScrollbar;
            }
        }

        /// <summary>
        /// Row under a y coordinate. With header 20, top row 10, offset 0 and row height 17, y = 55
        /// gives 10 + 35 / 17 = 12. Returns -1 in the header and past the last row; a y below the
        /// visible body is not rejected.
        /// </summary>
        private Int32 getRowByY(Int32 y)
        {
            if (y >= ShownColumnHeaderHeight)
            {
                Int32 index = vScrollBar.Value + (y - ShownColumnHeaderHeight + verticalLineOffset) / CurrentRowHeight;
                return (index < rowCount) ? index : -1;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Gets width of items row.
        /// </summary>
        private Int32 rowWidth
        {
            // Width drawn per row: the view width when rows fill it (owner draw or fit-to-width),
            // otherwise the full content width.
            get
            {
                if (ownerDraw || automaticallyResizeColumnsToFit)
                {
                    return totalAvailableSpace;
                }
                else
                {
                    return ContentWidth;
                }
            }
        }

        /// <summary>
        /// Gets width of the scroll-able area including all columns.
        /// </summary>
        public Int32 ContentWidth
        {
            // Multiline rows fill the available width; otherwise the sum of all column widths, 0
            // without columns.
            get
            {
                if (multiLine)
                {
                    return totalAvailableSpace;
                }
                else if (columns.Count == 0)
                {
                    return 0;
                }
                else
                {
                    Int32 sum = 0;
                    foreach (DataGridColumn column in columns)
                    {
                        sum += column.Width;
                    }
                    return sum;
                }
            }
        }

        /// <summary>
        /// Gets width of the content when the all columns have their preferred width.
        /// </summary>
        private Int32 preferedContentWidth
        {
            // Width the columns would take at their fixed or preferred widths; ResizeColumnsToFit
            // scales from this total.
            get
            {
                Int32 sum = 0;
                foreach (DataGridColumn column in columns)
                {
                    if (column.UseFixedWidth)
                    {
                        sum += column.FixedWidth;
                    }
                    else
                    {
                        sum += column.PreferredWidth;
                    }
                }
                return sum;
            }
        }

        /// <summary>
        /// Gets index of topmost item in grid.
        /// </summary>
        public Int32 TopItemIndex
        {
            // Index of the first row at least partly shown.
            get
            {
                return vScrollBar.Value;
            }
        }

        /// <summary>
        /// Gets index of last visible item.
        /// </summary>
        private Int32 lastVisibleIndex
        {
            // Top row plus the whole rows that fit, capped at rowCount: the first row not fully
            // shown, which is where EnsureVisible starts scrolling.
            get
            {
                Int32 index = vScrollBar.Value + (cellSpaceHeight / CurrentRowHeight);
                return (index > rowCount) ? rowCount : index;
            }
        }

        /// <summary>
        /// Returns horizontal space available for columns.
        /// </summary>
        private Int32 totalAvailableSpace
        {
            // View width left for columns after the vertical scrollbar.
            get
            {
                if (vScrollBar.Visible)
                {
                    Size s = ClientSize;
                    return s.Width - vScrollBar.Width;
                }
                else
                {
                    return ClientSize.Width;
                }
            }
        }

        private Boolean DrawingEnabled
        {
            // True outside BeginUpdate/EndUpdate.
            get
            {
                if (beginUpdateCounter == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        #endregion

        #region Constructors

        public ControlDataGrid()
        {
            // All setup is done in initialize.
            initialize();
        }

        #endregion

        /// <summary>
        /// Styles make the control paint everything itself: with Opaque and AllPaintingInWmPaint no
        /// background is erased, which is why OnPaint and drawCells fill every area not covered by
        /// rows. Fields are set before InitializeComponent because its BackColor and Size
        /// assignments reach overrides that use them; double buffering stays off during that call,
        /// so its first resize allocates no buffer, and is switched on afterwards.
        /// </summary>
        private void initialize()
        {
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.Opaque, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.Selectable, true);
            SetStyle(ControlStyles.StandardClick | ControlStyles.StandardDoubleClick, true);

            autoHeight = false;
            maxAutoHeightRows = 5;
            instanceLocker = new object();
            columnHeaderHeight = 20;
            showColumnHeader = true;
            showFocusRectangle = true;
            rowHeight = 17;
            rowCount = 0;
            hideSelection = false;
            // Both collections receive a back reference to this grid.
            columns = new DataGridColumnCollection(this);
            selectedIndices = new DataGridSelectedIndicesCollection(this);
            selectedIndices.CollectionChanged += selectedIndices_CollectionChanged;
            focusedIndex = -1;
            currentOperation = DataGridOperation.Browsing;
            cellSpacing = new Padding(4, 1, 4, 1);
            columnHeaderSpacing = new Padding(4, 1, 4, 1);
            editable = false;
            // Three-pixel hint line for column reordering.
            penHintLine = new Pen(SystemBrushes.WindowText, 3);
            multilineVerticalMargin = 2;
            multilineHorizontalMargin = 2;
            multilineMaxNumberOfLines = 2;
            multilineLineHeight = 17;
            showGrid = false;
            showGridInMultilineMode = true;
            fullRowSelect = false;
            scrollDownWithNewItems = true;
            cacheVisibleItems = false;
            letterLookupString = string.Empty;
            lastLetterLookup = DateTime.MinValue;
            oddItemBackColor = SystemColors.ControlLight;
            headerBackColor1 = SystemColors.ControlLight;
            headerBackColor2 = SystemColors.ControlLightLight;
            headerForeColor = SystemColors.ControlText;
            selectedItemBackColor1 = SystemColors.Highlight;
            selectedItemBackColor2 = SystemColors.Highlight;
            disabledItemBackColor1 = SystemColors.Control;
            disabledItemBackColor2 = SystemColors.Control;
            brushSelectedItem = SystemBrushes.Highlight;
            brushDisabledItem = SystemBrushes.Control;
            focusRectangleColor = SystemColors.Highlight;
            selectedItemForeColor = SystemColors.HighlightText;
            gridColor = Color.FromArgb(241, 241, 241);
            mnComboSelectedItemColor = Color.FromArgb(187, 221, 255);
            listCachedItems = new List<object>();
            useDoubleBuffering = false;

            // Setting BackColor in here also creates brushBackColor through the BackColor
            // override.
            InitializeComponent();

            useDoubleBuffering = true;
        }

        protected override Boolean ScaleChildren
        {
            // Lets WinForms scale the child scrollbars together with the control.
            get
            {
                return true;
            }
        }

        protected override void ScaleCore(float dx, float dy)
        {
            base.ScaleCore(dx, dy);
        }

        #region Private stuff

        /// <summary>
        /// Replaces the edit control: handlers attached to the old control are detached according
        /// to its type, it is removed and disposed, and a new hidden control of the requested kind
        /// is built at the given location and size and added as a child. enterEditMode then fills
        /// in its value and shows it.
        /// </summary>
        private void createEditControl(EditControlType type, Point location, Size size, DataGridColumn column)
        {
            if (editControl != null)
            {
                if (editControl is System.Windows.Forms.TextBox)
                {
                    System.Windows.Forms.TextBox tb = (System.Windows.Forms.TextBox)editControl;
                    tb.DoubleClick -= editControl_DoubleClick;
                    tb.TextChanged -= textBoxEditCell_TextChanged;
                    tb.Click -= editControl_Click;
                    tb.KeyDown -= editControl_KeyDown;
                    tb.LostFocus -= editControl_LostFocus;
                }
                else if (editControl is SelectableLabel)
                {
                    SelectableLabel sl = (SelectableLabel)editControl;
                    sl.DoubleClick -= editControl_DoubleClick;
                    sl.Click -= editControl_Click;
                    sl.KeyDown -= editControl_KeyDown;
                }
                else if (editControl is NumericUpDownEx)
                {
                    NumericUpDownEx nud = (NumericUpDownEx)editControl;
                    nud.Click -= editControl_Click;
                    nud.KeyDown -= editControl_KeyDown;
                }
                else if (editControl is DateTimePicker)
                {
                    DateTimePicker dtp = (DateTimePicker)editControl;
                    dtp.DoubleClick -= editControl_DoubleClick;
                    dtp.Click -= editControl_Click;
                    dtp.KeyDown -= editControl_KeyDown;
                }
                else if (editControl is ComboBoxEx)
                {
                    ComboBoxEx cbe = (ComboBoxEx)editControl;
                    cbe.DropDownClosed -= comboBoxMasterDetail_DropDownClosed;
                    cbe.DataGrid.cellNeedBackgroundColor -= MNMasterDetailDataGrid_CellNeedBackgroundColor;
                }

                Controls.Remove(editControl);
                editControl.Dispose();
            }

            switch (type)
            {
                case EditControlType.Text:
                    System.Windows.Forms.TextBox textBox = new System.Windows.Forms.TextBox();
                    // Borderless and in the grid's colors, so it blends into the cell.
                    textBox.BorderStyle = BorderStyle.None;
                    textBox.BackColor = BackColor;
                    textBox.ForeColor = ForeColor;
                    textBox.Location = location;
                    textBox.Name = "textEditCell";
                    textBox.Size = size;
                    textBox.TabIndex = 2;
                    textBox.Visible = false;
                    textBox.DoubleClick += editControl_DoubleClick;
                    textBox.TextChanged += textBoxEditCell_TextChanged;
                    textBox.Click += editControl_Click;
                    textBox.KeyDown += editControl_KeyDown;
                    textBox.LostFocus += editControl_LostFocus;
                    editControl = textBox;
                    break;
                case EditControlType.ReadOnlyText:
                    SelectableLabel label = new SelectableLabel();
                    label.Location = location;
                    label.ForeColor = ForeColor;
                    label.Name = "selectableLabel";
                    label.Size = size;
                    label.TabIndex = 2;
                    label.Visible = false;
                    label.DoubleClick += editControl_DoubleClick;
                    label.Click += editControl_Click;
                    label.KeyDown += editControl_KeyDown;
                    editControl = label;
                    break;
                case EditControlType.Number:
                    // Configured between BeginInit and EndInit, the ISupportInitialize bracket for
                    // batched property setup.
                    NumericUpDownEx numericUpDown = new NumericUpDownEx();
                    ((System.ComponentModel.ISupportInitialize)(numericUpDown)).BeginInit();
                    numericUpDown.BorderStyle = BorderStyle.None;
                    numericUpDown.ForcedHeight = 15;
                    numericUpDown.BackColor = BackColor;
                    numericUpDown.ForeColor = ForeColor;
                    numericUpDown.Location = location;
                    numericUpDown.Name = "numericUpDown";
                    numericUpDown.Size = size;
                    numericUpDown.TabIndex = 5;
                    numericUpDown.Visible = false;
                    numericUpDown.Click += editControl_Click;
                    numericUpDown.KeyDown += editControl_KeyDown;
                    ((System.ComponentModel.ISupportInitialize)(numericUpDown)).EndInit();
                    editControl = numericUpDown;
                    break;
                case EditControlType.DateTime:
                    DateTimePicker dateTimePicker = new DateTimePicker();
                    dateTimePicker.BackColor = BackColor;
                    dateTimePicker.BorderStyle = BorderStyle.None;
                    dateTimePicker.CalendarFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
                    dateTimePicker.CalendarForeColor = ForeColor;
                    dateTimePicker.CalendarBackColor = BackColor;
                    dateTimePicker.CalendarTitleBackColor = SystemColors.ActiveCaption;
                    dateTimePicker.CalendarTitleForeColor = SystemColors.ActiveCaptionText;
                    dateTimePicker.CalendarTrailingForeColor = SystemColors.GrayText;
                    dateTimePicker.ForeColor = ForeColor;
                    dateTimePicker.Location = location;
                    dateTimePicker.MaxDate = new DateTime(9998, 12, 31, 0, 0, 0, 0);
                    dateTimePicker.MinDate = new DateTime(1753, 1, 1, 0, 0, 0, 0);
                    dateTimePicker.Name = "dateTimePicker";
                    dateTimePicker.Size = size;
                    dateTimePicker.TabIndex = 4;
                    dateTimePicker.Value = new DateTime(2009, 3, 13, 17, 48, 8, 80);
                    dateTimePicker.Visible = false;
                    dateTimePicker.Format = DateTimePickerFormat.Custom;
                    // The picker shows the column's own DateTimeFormat.
                    dateTimePicker.CustomFormat = column.DateTimeFormat;
                    dateTimePicker.DoubleClick += editControl_DoubleClick;
                    dateTimePicker.Click += editControl_Click;
                    dateTimePicker.KeyDown += editControl_KeyDown;
                    editControl = dateTimePicker;
                    break;
                case EditControlType.MasterDetail:
                    ComboBoxEx masterDetailComboBox = new ComboBoxEx();
                    masterDetailComboBox.BackColor = BackColor;
                    masterDetailComboBox.ForeColor = ForeColor;
                    masterDetailComboBox.Location = location;
                    masterDetailComboBox.Name = "comboBoxMasterDetail";
                    masterDetailComboBox.Size = size;
                    masterDetailComboBox.TabIndex = 6;
                    masterDetailComboBox.Visible = false;
                    // The drop-down grid is at least the column's minimum combo width wide and at
                    // most its maximum combo height tall; MaxAutoHeightRows is that height in
                    // whole rows, for example 200 / 17 = 11.
                    masterDetailComboBox.DataGrid.MinimumSize = new Size(column.MasterDetailMinimumComboWidth, 1);
                    masterDetailComboBox.DataGrid.MaximumSize = new Size(Int32.MaxValue, column.MasterDetailMaximumComboHeight);
                    masterDetailComboBox.DataGrid.MaxAutoHeightRows = column.MasterDetailMaximumComboHeight / masterDetailComboBox.DataGrid.RowHeight;
                    masterDetailComboBox.UseLetterLookup = column.MasterDetailUseLetterLookup;
                    masterDetailComboBox.DropDownClosed += comboBoxMasterDetail_DropDownClosed;
                    // Hooked to the inner grid's private delegate field directly, which code in
                    // the same class may do, so many-to-many items already chosen get their own
                    // background.
                    masterDetailComboBox.DataGrid.cellNeedBackgroundColor += MNMasterDetailDataGrid_CellNeedBackgroundColor;
                    if (column.MasterDetailComboOwnerDraw)
                    {
                        // Drawing of the closed combo is handed to MasterDetailComboOwnerDraw
                        // handlers.
                        masterDetailComboBox.OwnerDraw += comboBoxMasterDetail_OwnerDraw;
                    }
                    editControl = masterDetailComboBox;
                    break;
            }

            // Added hidden; enterEditMode makes it visible and focuses it.
            Controls.Add(editControl);
        }

        /// <summary>
        /// Attached to text boxes only: leaving the box commits the value and repaints.
        /// </summary>
        private void editControl_LostFocus(object sender, EventArgs e)
        {
            if (currentOperation == DataGridOperation.CellEditing)
            {
                saveCurrentlyEditedValue();
            }
            Invalidate();
        }

        /// <summary>
        /// Draws the closed combo's face through MasterDetailComboOwnerDraw with the focused row's
        /// value. The bounds shrink by the cell spacing less one pixel on each side; with spacing
        /// (4, 1, 4, 1) that is left +3, top +0, width -6, height -0.
        /// </summary>
        private void comboBoxMasterDetail_OwnerDraw(object sender, ComboBoxOwnerDrawEventArgs e)
        {
            if (masterDetailComboOwnerDraw != null)
            {
                Rectangle editControlClientBounds = new Rectangle(
                    e.Bounds.Left + (CellSpacing.Left - 1),
                    e.Bounds.Top + (CellSpacing.Top - 1),
                    e.Bounds.Width - (CellSpacing.Horizontal - 2),
                    e.Bounds.Height - (CellSpacing.Vertical - 2));
                masterDetailComboOwnerDraw(this, new DataGridMasterDetailComboOwnerDrawEventArgs(columns[columnIndexBeingSelected], e.Graphics, editControlClientBounds, GetCellValue(columnIndexBeingSelected, dataSource[focusedIndex]), ForeColor, BackColor, brushBackColor, true, true));
            }
        }

        /// <summary>
        /// Colors items in the drop-down that are already in the edited cell's collection. Applies
        /// only to many-to-many columns, whose cell value must be an ICollection; membership is
        /// tested with Equals against each item's bound object.
        /// </summary>
        private void MNMasterDetailDataGrid_CellNeedBackgroundColor(object sender, DataGridCellNeedBackgroundColorEventArgs e)
        {
            DataGridColumn c = columns[columnIndexBeingSelected];
            if (c.MasterDetailModeStyle == MasterDetailModeStyle.MToN)
            {
                ICollection cellValue = (ICollection)GetCellValue(columnIndexBeingSelected, dataSource[focusedIndex]);
                Boolean isSelected = false;
                foreach (Object obj in cellValue)
                {
                    if (obj.Equals(e.BoundObject))
                    {
                        isSelected = true;
                        break;
                    }
                }
                if (isSelected)
                {
                    e.Color = mnComboSelectedItemColor;
                }
            }
        }

        /// <summary>
        /// Closing the drop-down commits the choice.
        /// </summary>
        private void comboBoxMasterDetail_DropDownClosed(object sender, EventArgs e)
        {
            saveCurrentlyEditedValue();
        }

        /// <summary>
        /// Header rectangle of a column, found by summing widths in collection order until the
        /// matching DisplayIndex. It is relative to the content start, or to the view when absolute
        /// subtracts the horizontal offset; empty when no column matches.
        /// </summary>
        private Rectangle getColumnHeaderBounds(DataGridColumn column, Boolean absolute)
        {
            Rectangle headerBounds = new Rectangle();
            Int32 sum;

            if (absolute)
            {
                sum = -horizontalOffset;
            }
            else
            {
                sum = 0;
            }

            foreach (DataGridColumn col in columns)
            {
                if (col.DisplayIndex == column.DisplayIndex)
                {
                    headerBounds = new Rectangle(sum, 0, column.Width, ShownColumnHeaderHeight);
                }
                sum += col.Width;
            }

            return headerBounds;
        }

        /// <summary>
        /// Cell rectangle for a row in the view, empty otherwise. Its y is row-aligned and does not
        /// subtract verticalLineOffset, unlike getRowBounds.
        /// </summary>
        private Rectangle getCellBounds(DataGridColumn column, Int32 index, Boolean absolute)
        {
            Rectangle cellBounds = new Rectangle();

            if (index >= vScrollBar.Value && index <= vScrollBar.Value + VisibleRowsCount)
            {
                Int32 sum;
                if (absolute)
                {
                    sum = -horizontalOffset;
                }
                else
                {
                    sum = 0;
                }

                foreach (DataGridColumn col in columns)
                {
                    if (col.DisplayIndex == column.DisplayIndex)
                    {
                        cellBounds = new Rectangle(sum, ShownColumnHeaderHeight + (index - vScrollBar.Value) * CurrentRowHeight, column.Width, CurrentRowHeight);
                    }
                    sum += col.Width;
                }
            }

            return cellBounds;
        }

        /// <summary>
        /// Cell rectangle shrunk by cellSpacing: the area text is drawn in.
        /// </summary>
        private Rectangle getClientCellBounds(DataGridColumn column, Int32 index, Boolean absolute)
        {
            Rectangle cellBounds = getCellBounds(column, index, absolute);
            return new Rectangle(cellBounds.X + cellSpacing.Left, cellBounds.Y + cellSpacing.Top, column.Width - cellSpacing.Left - cellSpacing.Right, CurrentRowHeight - cellSpacing.Top - cellSpacing.Bottom);
        }

        /// <summary>
        /// Rectangle of a visible row in control coordinates, including the partial row at the
        /// bottom when the offset is positive; the width is capped at the control width. Rows out
        /// of view give an empty rectangle.
        /// </summary>
        private Rectangle getRowBounds(Int32 index)
        {
            if (index >= vScrollBar.Value && index <= (vScrollBar.Value + VisibleRowsCount + (verticalLineOffset > 0 ? 1 : 0)))
            {
                return new Rectangle(0, ShownColumnHeaderHeight + (index - vScrollBar.Value) * CurrentRowHeight - verticalLineOffset, Math.Min(ContentWidth, Width), CurrentRowHeight);
            }
            else
            {
                return Rectangle.Empty;
            }
        }

        #endregion

        #region Scrolling

        /// <summary>
        /// Shows the horizontal bar when columns are wider than the space, sized to sit beside the
        /// vertical bar. Its visibility changes the body height, so refreshVScrollbar runs again
        /// whenever it flips. In fit-to-width mode the bar is simply hidden.
        /// </summary>
        private void refreshHScrollbar()
        {
            if (!automaticallyResizeColumnsToFit)
            {
                hScrollBar.SuspendLayout();

                if (ContentWidth > totalAvailableSpace)
                {
                    hScrollBar.Height = SystemInformation.HorizontalScrollBarHeight;
                    hScrollBar.Top = ClientSize.Height - hScrollBar.Height;

                    if (vScrollBar.Visible)
                    {
                        hScrollBar.Width = Math.Max(0, ClientSize.Width - vScrollBar.Width);
                    }
                    else
                    {
                        hScrollBar.Width = ClientSize.Width;
                    }

                    hScrollBar.Maximum = columns.Count;
                    hScrollBar.LargeChange = this.calculateHScrollbarLargeChange();

                    if (!hScrollBar.Visible)
                    {
                        hScrollBar.Visible = true;
                        refreshVScrollbar();
                    }
                }
                else if (hScrollBar.Visible)
                {
                    hScrollBar.Visible = false;
                    refreshVScrollbar();
                }

                // Keeps Value between 0 and Maximum - LargeChange after the column count or widths
                // change.
                hScrollBar.Value = Math.Max(0, Math.Min(hScrollBar.Value, hScrollBar.Maximum - hScrollBar.LargeChange));

                hScrollBar.ResumeLayout();
            }
            else if (hScrollBar.Visible)
            {
                hScrollBar.Visible = false;
            }
        }

        /// <summary>
        /// Shows the vertical bar when rows need more height than the body. The range is Maximum =
        /// rowCount - 1 with LargeChange = whole visible rows, so 100 rows with 10 visible can
        /// scroll to top row 90 at most. Showing or hiding it changes the width left for columns,
        /// so columns are refit, the header rebuilt, multiline positions recomputed and
        /// ClientSizeChanged raised.
        /// </summary>
        private void refreshVScrollbar()
        {
            if (((rowCount * CurrentRowHeight) > cellSpaceHeight))
            {
                // A body with no height is left alone.
                if (cellSpaceHeight > 0)
                {
                    vScrollBar.SuspendLayout();

                    if (vScrollBar.Value > rowCount)
                    {
                        vScrollBar.Value = rowCount;
                    }

                    vScrollBar.Width = SystemInformation.VerticalScrollBarWidth;
                    vScrollBar.Left = ClientSize.Width - vScrollBar.Width;

                    if (automaticallyResizeColumnsToFit || ContentWidth <= totalAvailableSpace)
                    {
                        vScrollBar.Height = ClientSize.Height;
                    }
                    else
                    {
                        vScrollBar.Height = Math.Max(0, ClientSize.Height - hScrollBar.Height);
                    }

                    vScrollBar.LargeChange = cellSpaceHeight / CurrentRowHeight;
                    vScrollBar.Maximum = rowCount - 1;

                    // Pulls the top row back so the last page is full.
                    if (vScrollBar.Value > vScrollBar.Maximum - vScrollBar.LargeChange)
                    {
                        vScrollBar.Value = vScrollBar.Maximum - vScrollBar.LargeChange + 1;
                    }

                    if (!vScrollBar.Visible)
                    {
                        vScrollBar.Visible = true;
                        ResizeColumnsToFit();
                        refreshColumnHeaderBackBuffer = true;
                        Invalidate();
                        ForceMultilineContentPositionRefresh();
                        OnClientSizeChanged(EventArgs.Empty);
                    }

                    vScrollBar.ResumeLayout();
                }
            }
            else
            {
                // All rows fit: reset the range, drop any pixel offset and rebuild the header at
                // its new width.
                if (vScrollBar.Visible)
                {
                    vScrollBar.SuspendLayout();
                    vScrollBar.Maximum = vScrollBar.Value = vScrollBar.LargeChange = 0;
                    vScrollBar.Visible = false;
                    verticalLineOffset = 0;
                    refreshColumnHeaderBackBuffer = true;
                    DisposeColumnHeaderBackBuffer();
                    vScrollBar.ResumeLayout();
                    ResizeColumnsToFit();
                    ForceMultilineContentPositionRefresh();
                    OnClientSizeChanged(EventArgs.Empty);
                }
                else
                {
                    vScrollBar.SuspendLayout();
                    vScrollBar.Maximum = vScrollBar.Value = vScrollBar.LargeChange = 0;
                    vScrollBar.Visible = false;
                    vScrollBar.ResumeLayout();
                }
            }
        }

        /// <summary>
        /// Vertical first, because the horizontal bar's width depends on whether the vertical one
        /// is shown.
        /// </summary>
        private void refreshScrollbars()
        {
            refreshVScrollbar();
            refreshHScrollbar();
            InvalidateWithCheck();
        }

        /// <summary>
        /// Gradient brushes span exactly one row, so they are rebuilt whenever row or header height
        /// may have changed; solid brushes need nothing.
        /// </summary>
        private void refreshBrushes()
        {
            if (brushSelectedItem is LinearGradientBrush)
            {
                brushSelectedItem.Dispose();
                brushSelectedItem = new LinearGradientBrush(new Rectangle(0, ShownColumnHeaderHeight, 100, CurrentRowHeight), selectedItemBackColor1, selectedItemBackColor2, LinearGradientMode.Vertical);
                matrixRowElementary = ((LinearGradientBrush)brushSelectedItem).Transform;
            }
            if (brushDisabledItem is LinearGradientBrush)
            {
                brushDisabledItem.Dispose();
                brushDisabledItem = new LinearGradientBrush(new Rectangle(0, ShownColumnHeaderHeight, 100, CurrentRowHeight), disabledItemBackColor1, disabledItemBackColor2, LinearGradientMode.Vertical);
                matrixRowElementary = ((LinearGradientBrush)brushDisabledItem).Transform;
            }
        }

        #endregion

        #region Multiline mode

        /// <summary>
        /// Draws the dragged header alone into its own bitmap with the default header painting;
        /// drawColumnReorderBitmap then shows it semi-transparent under the pointer.
        /// </summary>
        private void createColumnBeingReorderedBuffer(DataGridColumn column)
        {
            bitmapColumnBeingReorderedBuffer = new Bitmap(column.Width, ShownColumnHeaderHeight);

            Graphics g = Graphics.FromImage(bitmapColumnBeingReorderedBuffer);
            g.TextRenderingHint = TextRenderingHint.AntiAlias;

            drawDefaultColumnHeader(new DrawDataGridColumnHeaderEventArgs(g, column, new Rectangle(0, 0, column.Width, ShownColumnHeaderHeight), new Rectangle(columnHeaderSpacing.Left, columnHeaderSpacing.Top, column.Width - columnHeaderSpacing.Left - columnHeaderSpacing.Right, DisplaySettingsManager.Instance.Scale(columnHeaderHeight) - columnHeaderSpacing.Top - columnHeaderSpacing.Bottom)));
        }

        /// <summary>
        /// Multiline hit test: the row comes from y, and the column is the first whose laid-out
        /// content rectangle in that row contains the point. Returns false with column -1 when
        /// nothing is hit.
        /// </summary>
        private Boolean getMultilineRowAndColumnIndex(Point p, out Int32 rowIndex, out Int32 columnIndex)
        {
            columnIndex = -1;
            rowIndex = getRowByY(p.Y);
            if (rowIndex == -1)
            {
                return false;
            }

            Rectangle columnBounds;
            foreach (DataGridColumn column in columns)
            {
                columnBounds = getMultilineColumnBounds(column, rowIndex);
                if (columnBounds.Contains(p))
                {
                    columnIndex = column.DisplayIndex;
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region Column methods

        /// <summary>
        /// Column under x, summing widths in collection order. With widths 100, 80 and 120 and no
        /// scrolling, x = 150 gives the second column. Points outside every column fall back to the
        /// last column; -1 only when there are no columns.
        /// </summary>
        private Int32 getColumnIndex(Point p, Boolean absolute)
        {
            Int32 sum;

            if (absolute)
            {
                sum = -horizontalOffset;
            }
            else
            {
                sum = 0;
            }

            foreach (DataGridColumn column in columns)
            {
                if (p.X >= sum && p.X < sum + column.Width)
                {
                    return column.DisplayIndex;
                }
                sum += column.Width;
            }

            return columns.Count - 1;
        }

        /// <summary>
        /// Target display position when a dragged header is dropped: the first column whose
        /// midpoint lies right of the pointer, one less if that column is right of the dragged one,
        /// because removing the dragged column shifts it left. With three 100-pixel columns and the
        /// first dragged to x = 180, the third column's midpoint 250 is the first past the pointer,
        /// so the result is 2 - 1 = 1.
        /// </summary>
        private Int32 getColumnIndexForColumnReordering(Point p)
        {
            getColumnIndex(p, true);
            Int32 absoluteSum = -horizontalOffset;

            foreach (DataGridColumn column in columns)
            {
                if (p.X < absoluteSum + column.Width / 2)
                {
                    if (column.DisplayIndex > columnIndexBeingClicked)
                    {
                        return column.DisplayIndex - 1;
                    }

                    return column.DisplayIndex;
                }
                absoluteSum += column.Width;
            }

            return columns.Count - 1;
        }

        /// <summary>
        /// Walks a dotted path such as "A.B" from the component, using TypeDescriptor properties
        /// and falling back to public fields; returns null as soon as a step is null or not found.
        /// Empty segments are skipped.
        /// </summary>
        private Object getPropertyValue(Object component, String path)
        {
            string[] properties = path.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string property in properties)
            {
                if (component == null)
                {
                    return null;
                }

                PropertyDescriptor propertyDescriptor = TypeDescriptor.GetProperties(component)[property];
                if (propertyDescriptor == null)
                {
                    System.Reflection.FieldInfo fieldInfo = component.GetType().GetField(property);
                    if (fieldInfo != null)
                    {
                        component = fieldInfo.GetValue(component);
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    component = propertyDescriptor.GetValue(component);
                }
            }

            return component;
        }

        /// <summary>
        /// Returns the PropertyDescriptor of the last path segment after following the earlier
        /// segments by value; a missing intermediate property throws NullReferenceException.
        /// </summary>
        private Object getPropertyObject(Object component, String path)
        {
            String[] properties = path.Split(new char[] { '.' });

            for (Int32 i = 0; i < properties.Length; i++)
            {
                if (component == null)
                {
                    return null;
                }

                if (i == properties.Length - 1)
                {
                    return TypeDescriptor.GetProperties(component)[properties[i]];
                }

                component = TypeDescriptor.GetProperties(component)[properties[i]].GetValue(component);
            }

            return component;
        }

        /// <summary>
        /// Follows the path and sets the last property; a missing segment throws
        /// NullReferenceException, which setCellValue reports through SetPropertyError. Returns the
        /// object that owns the last property.
        /// </summary>
        private Object setPropertyObject(Object component, String path, Object value)
        {
            String[] properties = path.Split(new char[] { '.' });

            for (Int32 i = 0; i < properties.Length; i++)
            {
                if (component == null)
                {
                    return null;
                }

                if (i == properties.Length - 1)
                {
                    TypeDescriptor.GetProperties(component)[properties[i]].SetValue(component, value);
                }
                else
                {
                    component = TypeDescriptor.GetProperties(component)[properties[i]].GetValue(component);
                }
            }

            return component;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Whole rows that fit in the body, for example 300 / 17 = 17; a partial row at the bottom
        /// is not counted.
        /// </summary>
        public Int32 VisibleRowsCount
        {
            get
            {
                return cellSpaceHeight / CurrentRowHeight;
            }
        }

        /// <summary>
        /// Columns shown starting at the first scrolled-in one: widths are added until the view is
        /// filled, then one is subtracted.
        /// </summary>
        public Int32 VisibleColumnsCount
        {
            get
            {
                if (automaticallyResizeColumnsToFit)
                {
                    return columns.Count;
                }

                if (hScrollBar.Visible)
                {
                    Int32 sum = 0;
                    Int32 index = hScrollBar.Value;

                    while (index < columns.Count && sum < totalAvailableSpace)
                    {
                        sum += columns[index].Width;
                        index++;
                    }

                    return index - hScrollBar.Value - 1;
                }
                else
                {
                    return columns.Count;
                }
            }
        }

        /// <summary>
        /// Ensures that focused item is visible in current scroll position. Change the position if needed.
        /// </summary>
        /// <returns>Trie if the position of the grid was changed and content will be redrawn, false otherwise.</returns>
        public bool EnsureVisible()
        {
            // Scrolls to the hovered row in hover mode, otherwise to the focused one.
            if (HoverSelection)
            {
                return EnsureVisible(hoveredIndex);
            }
            else
            {
                return EnsureVisible(focusedIndex);
            }
        }

        /// <summary>
        /// Scrolls the grid to make item with specified index visible.
        /// </summary>
        /// <param name="index">Item index to be shown.</param>
        /// <returns>Trie if the position of the grid was changed and content will be redrawn, false otherwise.</returns>
        public bool EnsureVisible(Int32 index)
        {
            // Three cases: a row above the view is scrolled to the top with the offset cleared;
            // the top row shown only partly gets the offset cleared; a row at or past the first
            // not fully shown becomes the bottom full row, so index 50 with 17 visible rows sets
            // the top row to 34. Out-of-range indices and fully shown rows return false.
            if (index >= 0 && index < RowCount)
            {
                if (index < vScrollBar.Value)
                {
                    vScrollBar.Value = index;
                    verticalLineOffset = 0;
                    InvalidateWithCheck();
                    return true;
                }
                else if (index == vScrollBar.Value && verticalLineOffset > 0)
                {
                    verticalLineOffset = 0;
                    InvalidateWithCheck();
                    return true;
                }
                else if (vScrollBar.Maximum > 0 && index >= lastVisibleIndex && verticalLineOffset >= 0)
                {
                    vScrollBar.Value = (VisibleRowsCount == 0) ? 0 : index - VisibleRowsCount + 1;
                    InvalidateWithCheck();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Scrolls horizontally to reveal a column. Bounds are taken in the focused row because
        /// getCellBounds is empty for rows out of view, so nothing happens without focus. A column
        /// left of the view becomes the first; one right of it makes columns scroll out one by one
        /// until its right edge fits.
        /// </summary>
        public bool EnsureVisibleColumn(Int32 index)
        {
            if (index >= 0 && index < columns.Count && focusedIndex >= 0)
            {
                Rectangle columnBounds = getCellBounds(columns[index], focusedIndex, false);
                if (columnBounds.Left < horizontalOffset)
                {
                    hScrollBar.Value = index;
                    InvalidateWithCheck();
                    return true;
                }
                else if (columnBounds.Right > horizontalOffset + totalAvailableSpace)
                {
                    Int32 absoluteSum = horizontalOffset;
                    Int32 newIndex = hScrollBar.Value;

                    while (absoluteSum + totalAvailableSpace < columnBounds.Right && newIndex < columns.Count)
                    {
                        absoluteSum += columns[newIndex].Width;
                        newIndex++;
                    }
                    hScrollBar.Value = newIndex;
                    InvalidateWithCheck();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Determines whether the item lies outside the rows shown at the current scroll position.
        /// </summary>
        /// <param name="index">Index to test.</param>
        /// <returns>True if the item is above the first shown row or at or below the last one, false otherwise.</returns>
        public Boolean IsVisible(Int32 index)
        {
            // Same tests as EnsureVisible: a row above the top or at or past lastVisibleIndex
            // gives true, any other valid row false.
            if (index >= 0 && index < RowCount)
            {
                if (index < vScrollBar.Value)
                {
                    return true;
                }
                else if (vScrollBar.Maximum > 0 && index >= lastVisibleIndex)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Begins update of grid preventing the grid changes from redrawing.
        /// </summary>
        public void BeginUpdate()
        {
            // Calls nest; each must be matched by EndUpdate or EndUpdateWithoutInvalidate.
            beginUpdateCounter++;
        }

        /// <summary>
        /// Ends update of the grid. If there are changes, the grid will be redrawn.
        /// </summary>
        public void EndUpdate()
        {
            // Only the outermost call performs the deferred column fit and repaints.
            beginUpdateCounter--;
            if (beginUpdateCounter == 0)
            {
                if (resizeColumnsNeeded)
                {
                    resizeColumnsNeeded = false;
                    ResizeColumnsToFit();
                }
                Invalidate();
            }
        }

        /// <summary>
        /// Selects all items in the data source, if MultiSelect property is set to True.
        /// </summary>
        public void SelectAll()
        {
            // Selects indices 0 to RowCount - 1 in one CopyFrom call; focus and anchor are
            // unchanged.
            selectedIndices.Clear();
            Int32[] indices = new Int32[RowCount];
            for (Int32 i = 0; i < RowCount; i++)
            {
                indices[i] = i;
            }
            selectedIndices.CopyFrom(indices);
            InvalidateWithCheck();
        }

        /// <summary>
        /// Selects first item in the data source, if there are any.
        /// </summary>
        public void SelectFirst()
        {
            // Selects and focuses row 0, makes it the anchor and scrolls to it; the repaint comes
            // from EnsureVisible when it scrolls, otherwise from InvalidateWithCheck.
            // FocusedIndexChanged is raised whenever there are rows.
            selectedIndices.Clear();
            if (RowCount == 0)
            {
                return;
            }
            // Adds index 0, the first row.
            selectedIndices.Add(0);
            focusedIndex = 0;
            selectionMark = 0;
            if (EnsureVisible() == false)
            {
                InvalidateWithCheck();
            }

            if (focusedIndexChanged != null)
            {
                focusedIndexChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Selects last item in the data source, if there are any.
        /// </summary>
        public void SelectLast()
        {
            // Same as SelectFirst, for the last row.
            selectedIndices.Clear();
            selectedIndices.Add(RowCount - 1);
            focusedIndex = RowCount - 1;
            selectionMark = RowCount - 1;
            if (EnsureVisible() == false)
            {
                InvalidateWithCheck();
            }

            if (focusedIndexChanged != null)
            {
                focusedIndexChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Selects item next to the focused item in the data source, if next item exists.
        /// </summary>
        public void SelectNext()
        {
            // Moves focus and the single selection down one row; the anchor stays where it was.
            if (focusedIndex >= 0 && focusedIndex < RowCount - 1)
            {
                focusedIndex++;
                selectedIndices.Clear();
                selectedIndices.Add(focusedIndex);
                if (EnsureVisible() == false)
                {
                    InvalidateWithCheck();
                }

                if (focusedIndexChanged != null)
                {
                    focusedIndexChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Selects item previous to the focused item in the data source, if previous item exists.
        /// </summary>
        public void SelectPrevious()
        {
            // Moves focus and the single selection up one row; the anchor stays where it was.
            if (focusedIndex >= 1)
            {
                focusedIndex--;
                selectedIndices.Clear();
                selectedIndices.Add(focusedIndex);
                if (EnsureVisible() == false)
                {
                    InvalidateWithCheck();
                }

                if (focusedIndexChanged != null)
                {
                    focusedIndexChanged(this, EventArgs.Empty);
                }
            }
        }

        #endregion

        #region Protected methods

        private void EndUpdateWithoutInvalidate()
        {
            // EndUpdate without the final repaint, for callers that already invalidated what
            // changed.
            beginUpdateCounter--;
            if (beginUpdateCounter == 0)
            {
                if (resizeColumnsNeeded)
                {
                    resizeColumnsNeeded = false;
                    ResizeColumnsToFit();
                }
            }
        }

        /// <summary>
        /// Calls this.Invalidate() method if drawing is currently enabled. Otherwise, drawing is handled at the end of operations.
        /// </summary>
        public void InvalidateWithCheck()
        {
            // Skipped inside BeginUpdate; the outermost EndUpdate repaints instead.
            if (DrawingEnabled)
            {
                this.Invalidate();
            }
        }

        /// <summary>
        /// Draws a cell's text with GDI on the graphics' device context. ExtTextOut with ETO_OPAQUE
        /// fills the rectangle with the background color and ETO_CLIPPED keeps the text inside it,
        /// so one call paints the whole cell interior; only solid backgrounds are possible this
        /// way.
        /// </summary>
        public void DrawCellWithWinAPI(Graphics g, String text, Rectangle rect, Color foreground, Color background, HorizontalAlignment alignment)
        {
            Win32.RECT winApiRect = new Win32.RECT(rect);
            IntPtr hdc = IntPtr.Zero;
            try
            {
                hdc = g.GetHdc();

                Win32.SetTextColor(hdc, ColorTranslator.ToWin32(foreground));
                Win32.SetBkColor(hdc, ColorTranslator.ToWin32(background));

                switch (alignment)
                {
                    case HorizontalAlignment.Left:
                        Win32.ExtTextOut(hdc, rect.X, rect.Y, Win32.ETO_CLIPPED | Win32.ETO_OPAQUE, ref winApiRect, text, text.Length, IntPtr.Zero);
                        break;
                    case HorizontalAlignment.Center:
                        Win32.SetTextAlign(hdc, TA_CENTER);
                        // With centre alignment x is the middle of the rectangle; right alignment
                        // uses the right edge.
                        Win32.ExtTextOut(hdc, rect.X + rect.Width / 2, rect.Y, Win32.ETO_CLIPPED | Win32.ETO_OPAQUE, ref winApiRect, text, text.Length, IntPtr.Zero);
                        Win32.SetTextAlign(hdc, TA_LEFT);
                        break;
                    case HorizontalAlignment.Right:
                        Win32.SetTextAlign(hdc, TA_RIGHT);
                        Win32.ExtTextOut(hdc, rect.Right, rect.Y, Win32.ETO_CLIPPED | Win32.ETO_OPAQUE, ref winApiRect, text, text.Length, IntPtr.Zero);
                        Win32.SetTextAlign(hdc, TA_LEFT);
                        break;
                }
            }
            finally
            {
                // The device context is released in finally so a failed call does not leave the
                // Graphics locked.
                if (hdc != IntPtr.Zero)
                {
                    g.ReleaseHdc();
                }
            }
        }

        /// <summary>
        /// Path for non-solid (gradient) backgrounds: fill with the brush, then draw the text with
        /// TextRenderer, without prefix handling or padding and aligned as the column says.
        /// </summary>
        public void DrawCellManually(Graphics g, String text, Font font, Rectangle rect, Color foreground, Brush background, HorizontalAlignment alignment)
        {
            g.FillRectangle(background, rect);

            TextFormatFlags flags = TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding;
            if (alignment == HorizontalAlignment.Center)
            {
                flags |= TextFormatFlags.HorizontalCenter;
            }
            else if (alignment == HorizontalAlignment.Right)
            {
                flags |= TextFormatFlags.Right;
            }
            TextRenderer.DrawText(g, text, font, rect, foreground, flags);
        }

        /// <summary>
        /// Paints the whole control. The snapshot at the top feeds ScrollContent. Inside the lock:
        /// with no columns and no owner drawing just the background; otherwise the header bitmap,
        /// then either the reorder ghost or the rows, and the corner square between two visible
        /// scrollbars. Inside BeginUpdate nothing is drawn, but an existing buffer is still
        /// rendered, so the last frame is shown again.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            lastBottomSpaceHeight = calculateCurrentBottomSpaceSize();
            lastVScrollBarValue = vScrollBar.Value;
            lastVScrollBarLargeChange = vScrollBar.LargeChange;

            if (Width > 0 && Height > 0)
            {
                if (DrawingEnabled)
                {
                    Graphics g;

                    lock (instanceLocker)
                    {
                        if (bufferedGraphics != null)
                        {
                            g = bufferedGraphics.Graphics;
                        }
                        else
                        {
                            g = e.Graphics;
                        }

                        g.SmoothingMode = SmoothingMode.HighSpeed;

                        if (columns.Count == 0 && !ownerDraw)
                        {
                            g.FillRectangle(brushBackColor, new Rectangle(0, 0, this.Width, this.Height));
                        }
                        else
                        {
                            // Selects the control font into the device context for the GDI text
                            // calls.
                            selectFont(g, this.Font);

                            if (showColumnHeader && columns.Count > 0)
                            {
                                drawColumnHeaders(g);
                            }

                            // While a header is dragged only the ghost is drawn over the header;
                            // rows are not redrawn.
                            if (currentOperation == DataGridOperation.ColumnReordering)
                            {
                                drawColumnReorderBitmap(g);
                            }
                            else
                            {
                                drawCells(g, e.ClipRectangle);
                            }
                        }

                        if (hScrollBar.Visible && vScrollBar.Visible)
                        {
                            g.FillRectangle(brushBackColor, new Rectangle(vScrollBar.Left, hScrollBar.Top, vScrollBar.Width, hScrollBar.Height));
                        }
                    }
                }

                if (bufferedGraphics != null)
                {
                    bufferedGraphics.Render();
                }

                // Recorded for drawCells' reuse of scrolled rows on the next paint.
                lastPaintingStartRowIndex = vScrollBar.Value;
                lastPaintingVerticalOffset = verticalLineOffset;
                reuseScrollingRowsGraphics = false;

                // A visible edit control is repainted on top of the freshly drawn grid.
                if (editControlsCreated && editControl.Visible)
                {
                    editControl.Invalidate();
                }
            }
        }

        protected override void OnGotFocus(EventArgs e)
        {
            // Selection colors depend on focus, so gaining or losing it repaints.
            base.OnGotFocus(e);
            Invalidate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            Invalidate();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);

            // Auto height recomputes the height; the resulting second SizeChanged computes the
            // same height, so the chain stops there.
            if (autoHeight)
            {
                proceedAutoHeight();
            }
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            // Ignored while disposing; otherwise a visibility change refits columns and scroll
            // ranges.
            if (!Disposing)
            {
                base.OnVisibleChanged(e);

                ResizeColumnsToFit();
                refreshScrollbars();
            }
        }

        public override Color BackColor
        {
            get
            {
                return base.BackColor;
            }
            set
            {
                // Keeps brushBackColor, used for every background fill, in step with the color.
                if (brushBackColor != null)
                    brushBackColor.Dispose();

                brushBackColor = new SolidBrush(value);
                base.BackColor = value;
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Takes focus and records the press. Over a row, the click is handled now only if the
            // row is not selected and either no cell is current or the current cell's column edits
            // on double click; pressing an already selected row waits for the release, so dragging
            // a multi-selection does not first reduce it. Over the header, a resize cursor starts
            // a resize, the multiline header gets pressed, and otherwise the pressed column is
            // remembered.
            mouseClickAlreadyHandled = false;
            if (!Focused)
            {
                Focus();
            }
            lastClickLocation = e.Location;
            lastKeyDownData = Keys.None;
            lastMouseButtonsClicked = e.Button;
            Int32 rowIndex = getRowByY(e.Y);
            if (rowIndex >= 0)
            {
                if (!selectedIndices.Contains(rowIndex) && (columnIndexBeingSelected == -1 || columns[columnIndexBeingSelected].EditStyle == EditStyleType.DoubleClick))
                {
                    mouseClickAlreadyHandled = true;
                    handleMouseClick(e);
                }
            }
            else if (e.Y <= ShownColumnHeaderHeight)
            {
                // The cursor is SizeWE only when performMouseMove saw the pointer near a border.
                if (Cursor == Cursors.SizeWE)
                {
                    // for resizing
                    Int32 absoluteSum = -horizontalOffset;
                    foreach (DataGridColumn column in columns)
                    {
                        absoluteSum += column.Width;
                        if (e.X >= absoluteSum - columnResizeTolerance && e.X <= absoluteSum + columnResizeTolerance)
                        {
                            columnIndexBeingResized = column.DisplayIndex;
                            if (e.Button == MouseButtons.Left)
                            {
                                // Only the left button resizes; an open edit is committed first.
                                this.columnsBeforeColumnResize = new DataGridColumn[columns.Count];
                                columns.CopyTo(this.columnsBeforeColumnResize, 0);
                                if (currentOperation == DataGridOperation.CellEditing)
                                {
                                    saveCurrentlyEditedValue();
                                }
                                currentOperation = DataGridOperation.ColumnResizing;
                            }
                            break;
                        }
                    }
                }
                else
                {
                    // for click and drag
                    if (multiLine)
                    {
                        this.multilineHeaderBeingClicked = true;
                        if (e.Button == MouseButtons.Left)
                        {
                            this.refreshColumnHeaderBackBuffer = true;
                            this.InvalidateWithCheck();
                        }
                    }
                    else
                    {
                        // Single-line header: remember which column was pressed, for click, sort
                        // and reorder handling on release.
                        Int32 absoluteSum = -horizontalOffset;
                        foreach (DataGridColumn column in columns)
                        {
                            if (e.X >= absoluteSum && e.X <= absoluteSum + column.Width)
                            {
                                columnIndexBeingClicked = column.DisplayIndex;
                                if (e.Button == MouseButtons.Left)
                                {
                                    this.refreshColumnHeaderBackBuffer = true;
                                    this.InvalidateWithCheck();
                                }
                                break;
                            }
                            absoluteSum += column.Width;
                        }
                    }
                }
            }

            base.OnMouseDown(e);
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            // Raises CellDoubleClicked for the cell at the last press, and marks the click handled
            // so the release does not act on it again.
            this.mouseClickAlreadyHandled = true;
            if (((MouseEventArgs)e).Button == MouseButtons.Left && cellDoubleClicked != null)
            {
                Int32 colIndex = getColumnIndex(this.lastClickLocation, true);
                Int32 rowIndex = getRowByY(this.lastClickLocation.Y);
                if (colIndex >= 0 && colIndex < this.columns.Count && rowIndex > -1)
                {
                    cellDoubleClicked(this, new DataGridCellClickedEventArgs(this.columns[colIndex], rowIndex, this.getCellBounds(this.columns[colIndex], rowIndex, false), MouseButtons.Left, this.FocusedItem, new Point(0, 0)));
                }
            }

            base.OnDoubleClick(e);
        }

        private void setSelectionRange(Int32 index)
        {
            // Replaces the selection with every row between the anchor and index, inclusive:
            // anchor 5 and index 2 select 2, 3, 4 and 5. Rows in view are invalidated. Does
            // nothing without an anchor.
            if (selectionMark != -1)
            {
                clearSelectedIndicesAndTagDirtyRows();
                if (selectionMark >= RowCount)
                {
                    throw new ArgumentException();
                }
                Int32[] indices = new Int32[Math.Abs(index - selectionMark) + 1];
                Int32 i = 0;
                for (Int32 iRow = Math.Min(index, selectionMark); iRow <= Math.Max(index, selectionMark); iRow++)
                {
                    indices[i] = iRow;
                    if (iRow >= vScrollBar.Value && iRow <= vScrollBar.Value + VisibleRowsCount + 1)
                    {
                        this.Invalidate(getRowBounds(iRow));
                    }
                    i++;
                }
                selectedIndices.CopyFrom(indices);
            }
        }

        private void performMouseMove(MouseEventArgs e)
        {
            // Handles pointer movement by mode: column resizing, starting or continuing a header
            // drag, dragging items out, the header resize cursor, and hover tracking.
            if (currentOperation == DataGridOperation.ColumnResizing)
            {
                refreshColumnHeaderBackBuffer = true;
                if (!automaticallyResizeColumnsToFit)
                {
                    // Without fit-to-width the column simply follows the pointer from its width at
                    // the press, never narrower than the minimum.
                    Int32 newColumnWidth = columnsBeforeColumnResize[columnIndexBeingResized].Width + e.X - lastClickLocation.X;
                    if (newColumnWidth < minimumColumnWidth)
                    {
                        columns[columnIndexBeingResized].Width = minimumColumnWidth;
                    }
                    else
                    {
                        columns[columnIndexBeingResized].Width = newColumnWidth;
                    }

                    DisposeColumnHeaderBackBuffer();
                    if (currentOperation == DataGridOperation.CellEditing)
                    {
                        repositionEditControl();
                    }
                }
                else if (columnIndexBeingResized < columns.Count - 1)
                {
                    // Fit-to-width: the last column cannot be resized. The code works in preferred
                    // widths, which ResizeColumnsToFit then scales to the view, so width taken
                    // from or given to this column goes to the columns on its right.
                    Int32 width = 0;
                    width = columnsBeforeColumnResize[columnIndexBeingResized].Width + e.X - lastClickLocation.X;

                    if (width < minimumColumnWidth)
                    {
                        // handle if we are under the minimum width
                        columns[columnIndexBeingResized].PreferredWidth = (Int32)(columnsBeforeColumnResize[columnIndexBeingResized].PreferredWidth * (Single)((Single)minimumColumnWidth / (Single)columnsBeforeColumnResize[columnIndexBeingResized].Width));

                        // Below the minimum: this column's preferred width is scaled to the
                        // minimum, and the freed preferred width is shared among the columns to
                        // its right in proportion to their preferred widths.
                        Int32 tempSum = 0;
                        for (Int32 i = columnIndexBeingResized + 1; i < columns.Count; i++)
                        {
                            tempSum += columnsBeforeColumnResize[i].PreferredWidth;
                        }
                        Int32 toBeShared = columnsBeforeColumnResize[columnIndexBeingResized].PreferredWidth - columns[columnIndexBeingResized].PreferredWidth;
                        for (Int32 i = columnIndexBeingResized + 1; i < columns.Count; i++)
                        {
                            columns[i].PreferredWidth = Math.Max(0, columnsBeforeColumnResize[i].PreferredWidth + (Int32)(((Single)columnsBeforeColumnResize[i].PreferredWidth / tempSum) * toBeShared));
                        }
                    }
                    else if (e.X > this.Width - (columns.Count - columnIndexBeingResized) * minimumColumnWidth)
                    {
                        // Pointer too close to the right edge to leave every remaining column its
                        // minimum: each of them gets the preferred equivalent of the minimum
                        // width.
                        Int32 newWidth = (Int32)(columnsBeforeColumnResize[columnIndexBeingResized].PreferredWidth * (Single)((Single)minimumColumnWidth / (Single)columnsBeforeColumnResize[columnIndexBeingResized].Width));
                        for (Int32 i = columnIndexBeingResized + 1; i < columns.Count; i++)
                        {
                            columns[i].PreferredWidth = Math.Max(0, newWidth);
                        }
                    }
                    else
                    {
                        // General case: the change in this column's width is shared among the
                        // flexible columns to its right in proportion to their widths, converted
                        // to preferred units by ratio = total preferred / total width of all
                        // flexible columns. This column then takes what is left of the scaled
                        // total, so the sum stays the same. With ratio 1, this column at 200 and
                        // two right columns at 100 dragged to 160, 40 is shared, each right column
                        // becomes 120 and this column gets 400 - 240 = 160.
                        Int32 sum1 = 0;
                        Int32 sum2 = 0;

                        for (Int32 i = columnIndexBeingResized + 1; i < columns.Count; i++)
                        {
                            if (!columnsBeforeColumnResize[i].UseFixedWidth)
                            {
                                sum1 += columnsBeforeColumnResize[i].Width;
                                sum2 += columnsBeforeColumnResize[i].PreferredWidth;
                            }
                        }

                        Int32 toBeShared1 = columnsBeforeColumnResize[columnIndexBeingResized].Width - width;
                        Int32 sum3 = 0;

                        for (Int32 i = columnIndexBeingResized; i < columns.Count; i++)
                        {
                            if (!columnsBeforeColumnResize[i].UseFixedWidth)
                            {
                                sum3 += columnsBeforeColumnResize[i].Width;
                            }
                        }

                        for (Int32 i = columnIndexBeingResized + 1; i < columns.Count; i++)
                        {
                            if (!columnsBeforeColumnResize[i].UseFixedWidth)
                            {
                                Int32 temp = Math.Max(0, columnsBeforeColumnResize[i].Width + (Int32)(((Single)columnsBeforeColumnResize[i].Width / (Single)sum1) * toBeShared1));
                                // Right columns that would fall below the minimum take the minimum
                                // out of the total instead.
                                if (temp < minimumColumnWidth)
                                {
                                    sum3 -= minimumColumnWidth;
                                }
                            }
                        }

                        Int32 sum4 = 0;
                        Int32 sum5 = 0;

                        foreach (DataGridColumn column in columnsBeforeColumnResize)
                        {
                            if (!column.UseFixedWidth)
                            {
                                sum4 += column.Width;
                                sum5 += column.PreferredWidth;
                            }
                        }

                        Single ratio = (Single)sum5 / (Single)sum4;
                        Int32 sum3Scaled = (Int32)(sum3 * ratio);
                        Int32 sum3Remaining = sum3Scaled;

                        for (Int32 i = columnIndexBeingResized + 1; i < columns.Count; i++)
                        {
                            if (!columnsBeforeColumnResize[i].UseFixedWidth)
                            {
                                Int32 temp = Math.Max(0, columnsBeforeColumnResize[i].Width + (Int32)(((Single)columnsBeforeColumnResize[i].Width / (Single)sum1) * toBeShared1));
                                if (temp < minimumColumnWidth)
                                {
                                    columns[i].PreferredWidth = (Int32)(columnsBeforeColumnResize[columnIndexBeingResized].PreferredWidth * (Single)((Single)minimumColumnWidth / (Single)columnsBeforeColumnResize[columnIndexBeingResized].Width));
                                }
                                else
                                {
                                    columns[i].PreferredWidth = Math.Max(0, columnsBeforeColumnResize[i].PreferredWidth + (Int32)(((Single)columnsBeforeColumnResize[i].PreferredWidth / (Single)sum2) * toBeShared1 * ratio));
                                    sum3Remaining -= columns[i].PreferredWidth;
                                }
                            }
                        }

                        if (!columns[columnIndexBeingResized].UseFixedWidth)
                        {
                            columns[columnIndexBeingResized].PreferredWidth = sum3Remaining;
                        }
                    }

                    // Converts the new preferred widths into real widths.
                    ResizeColumnsToFit();
                }
                InvalidateWithCheck();
            }
            else if (currentOperation != DataGridOperation.ColumnReordering && columnIndexBeingClicked >= 0 && lastMouseButtonsClicked == MouseButtons.Left && !multiLine)
            {
                // A pressed header becomes a reorder drag once the pointer passes the system drag
                // distance.
                if (Math.Abs(lastClickLocation.X - e.X - horizontalOffset) >= SystemInformation.DragSize.Width || Math.Abs(lastClickLocation.Y - e.Y) >= SystemInformation.DragSize.Height)
                {
                    createColumnBeingReorderedBuffer(columns[columnIndexBeingClicked]);
                    currentOperation = DataGridOperation.ColumnReordering;
                    lastMousePosition = new Point(e.X, e.Y);
                    InvalidateWithCheck();
                }
            }
            else if (currentOperation == DataGridOperation.ColumnReordering)
            {
                // During a reorder the ghost follows the pointer.
                lastMousePosition = new Point(e.X, e.Y);
                InvalidateWithCheck();
            }
            else if (e.Button == MouseButtons.Left)
            {
                // drag&drop of item from grid body
                if (Math.Abs(lastClickLocation.X - e.X) >= SystemInformation.DragSize.Width && Math.Abs(lastClickLocation.Y - e.Y) >= SystemInformation.DragSize.Height && !multilineHeaderBeingClicked)
                {
                    // Dragging items out starts only after moving past the drag size on both axes.
                    // If the pressed row is not selected, it becomes the only selection and the
                    // focus before ItemDrag is raised with the focused item.
                    Int32 rowIndex = getRowByY(lastClickLocation.Y);
                    if (rowIndex > -1)
                    {
                        if (rowIndex != focusedIndex && !selectedIndices.Contains(rowIndex))
                        {
                            clearSelectedIndicesAndTagDirtyRows();
                            selectedIndices.Add(rowIndex);
                            selectionMark = rowIndex;
                            Invalidate();

                            focusedIndex = rowIndex;
                            if (focusedIndexChanged != null)
                            {
                                focusedIndexChanged(this, EventArgs.Empty);
                            }
                        }

                        if (itemDrag != null)
                        {
                            itemDrag(this, new DataGridItemDragEventArgs(e.Button, FocusedItem));
                        }
                    }
                }
            }
            else if (e.Y < ShownColumnHeaderHeight && !multiLine)
            {
                // Over the header with no button pressed: show the resize cursor near the right
                // border of any non-fixed column unless a context menu is open, remembering the
                // previous cursor to restore later.
                Int32 absoluteSum = -horizontalOffset;
                Boolean inResizingBounds = false;
                foreach (DataGridColumn column in columns)
                {
                    absoluteSum += column.Width;
                    if (!column.UseFixedWidth && e.X >= absoluteSum - columnResizeTolerance && e.X <= absoluteSum + columnResizeTolerance)
                    {
                        inResizingBounds = true;
                        break;
                    }
                }
                if (inResizingBounds && !isSomeContextMenuShown())
                {
                    if (Cursor != Cursors.SizeWE)
                    {
                        cursorBeforeResizing = Cursor;
                        Cursor = Cursors.SizeWE;
                    }
                }
                else if (Cursor != cursorBeforeResizing)
                {
                    Cursor = cursorBeforeResizing;
                }
            }
            else
            {
                // Elsewhere: in hover mode repaint the old and new hovered rows and move the
                // hover, then restore the normal cursor.
                if (hoverSelection)
                {
                    Int32 rowIndex = getRowByY(e.Y);
                    if ((getColumnIndex(e.Location, true) > -1) && (hoveredIndex != rowIndex))
                    {
                        Invalidate(getRowBounds(hoveredIndex));
                        Invalidate(getRowBounds(rowIndex));
                        hoveredIndex = rowIndex;
                    }
                }
                Cursor = cursorBeforeResizing;
            }
        }

        private Boolean isSomeContextMenuShown()
        {
            // True while any of the grid's three context menus is open, so the header cursor is
            // not changed under a menu.
            if (ContextMenuStrip != null && ContextMenuStrip.Visible)
            {
                return true;
            }
            if (NoDataContextMenuStrip != null && NoDataContextMenuStrip.Visible)
            {
                return true;
            }
            if (ColumnHeaderContextMenuStrip != null && ColumnHeaderContextMenuStrip.Visible)
            {
                return true;
            }
            return false;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Movement over the vertical scrollbar reaches the same method through
            // vScrollBar_MouseMove.
            performMouseMove(e);
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Finishes what the press started. Left button: end a resize, apply a reorder, handle
            // a header click (event and sort toggle), or run a body click that the press did not
            // handle. Right button: a header click without movement raises the event and shows the
            // header menu, otherwise the body click runs. Afterwards the multiline header opens
            // its sort menu and the release time is stored.
            Int32 rowIndex = getRowByY(e.Y);

            switch (e.Button)
            {
                case MouseButtons.Left:
                    if (currentOperation == DataGridOperation.ColumnResizing)
                    {
                        // Scroll ranges follow the new width, and the column to the right is
                        // brought into view.
                        DataGridColumn column = columns[columnIndexBeingResized];

                        refreshScrollbars();
                        EnsureVisibleColumn(columnIndexBeingResized + 1);

                        currentOperation = DataGridOperation.Browsing;
                        if (columnResized != null)
                        {
                            columnResized(this, new DataGridColumnResizedEventArgs(column));
                        }
                    }
                    else if (currentOperation == DataGridOperation.ColumnReordering)
                    {
                        // The drop is applied only when released over the header row;
                        // ColumnReordered is raised either way with the old display index.
                        Int32 newDisplayIndex = getColumnIndexForColumnReordering(e.Location);
                        DataGridColumn reorderedColumn = columns[columnIndexBeingClicked];
                        Int32 oldDisplayIndex = reorderedColumn.DisplayIndex;

                        if (e.Y >= 0 && e.Y < ShownColumnHeaderHeight)
                        {
                            columns[columnIndexBeingClicked].DisplayIndex = newDisplayIndex;
                            refreshColumnHeaderBackBuffer = true;
                        }
                        currentOperation = DataGridOperation.Browsing;
                        refreshColumnHeaderBackBuffer = true;
                        InvalidateWithCheck();
                        if (columnReordered != null)
                        {
                            columnReordered(this, new DataGridColumnReorderedEventArgs(reorderedColumn, oldDisplayIndex));
                        }
                    }
                    else if (columnIndexBeingClicked >= 0)
                    {
                        if (e.Y >= 0 && e.Y < ShownColumnHeaderHeight)
                        {
                            if (columnHeaderClicked != null)
                            {
                                columnHeaderClicked(this, new DataGridColumnHeaderClickedEventArgs(columns[columnIndexBeingClicked], MouseButtons.Left));
                            }

                            if (useSorting == true)
                            {
                                if (currentOperation == DataGridOperation.CellEditing)
                                {
                                    saveCurrentlyEditedValue();
                                }

                                DataGridColumn oldSortColumn = sortColumn;
                                SortOrder oldSortOrder = sortOrder;
                                // Clicking the sort column again flips the order; another column
                                // becomes the sort column in ascending order.
                                if (sortColumn != null && columnIndexBeingClicked == sortColumn.DisplayIndex)
                                {
                                    if (sortOrder == SortOrder.Ascending)
                                    {
                                        sortOrder = SortOrder.Descending;
                                    }
                                    else
                                    {
                                        sortOrder = SortOrder.Ascending;
                                    }
                                }
                                else
                                {
                                    sortColumn = columns[columnIndexBeingClicked];
                                    sortOrder = SortOrder.Ascending;
                                }

                                if (sortChanged != null)
                                {
                                    sortChanged(this, new DataGridSortChangedEventArgs(oldSortColumn, oldSortOrder, sortColumn, sortOrder));
                                }
                            }
                        }

                        refreshColumnHeaderBackBuffer = true;
                        InvalidateWithCheck();
                    }
                    else if (!mouseClickAlreadyHandled && !multilineHeaderBeingClicked && columnIndexBeingClicked == -1)
                    {
                        // A body click that the press did not handle.
                        handleMouseClick(e);
                    }
                    break;
                case MouseButtons.Right:
                    // Ignored while the left button is still down.
                    if ((Control.MouseButtons & MouseButtons.Left) != 0)
                    {
                        return;
                    }

                    // Header right click within 5 pixels of the press: the event gets the column
                    // (null for the multiline header), then the header menu opens at the cursor.
                    if (columnIndexBeingClicked >= 0 || multilineHeaderBeingClicked)
                    {
                        // DataGridColumnHeaderClicked

                        if (Math.Abs(lastClickLocation.X - e.X) < 5 && Math.Abs(lastClickLocation.Y - e.Y) < 5)
                        {
                            currentOperation = DataGridOperation.Browsing;

                            this.Invalidate();

                            if (columnHeaderClicked != null)
                            {
                                columnHeaderClicked(this, new DataGridColumnHeaderClickedEventArgs(multilineHeaderBeingClicked ? null : columns[columnIndexBeingClicked], MouseButtons.Right));
                            }

                            if (e.Button == MouseButtons.Right && columnHeaderContextMenuStrip != null)
                            {
                                Cursor = Cursors.Default;
                                columnHeaderContextMenuStrip.Show(Cursor.Position);
                            }
                            break;
                        }
                    }

                    if (!mouseClickAlreadyHandled)
                    {
                        handleMouseClick(e);
                    }
                    break;
            }

            // Multiline: a header press opens the sort-column menu on release, for either button.
            // Single-line: the pressed column is forgotten.
            if (multiLine)
            {
                if (multilineHeaderBeingClicked)
                {
                    multilineHeaderBeingClicked = false;
                    refreshColumnHeaderBackBuffer = true;
                    openMultilineContextMenu();
                    InvalidateWithCheck();
                }
            }
            else
            {
                columnIndexBeingClicked = -1;
            }
            // Read by editControl_Click to recognise double clicks that land on the edit control.
            lastClickTime = DateTime.Now;
            base.OnMouseUp(e);
        }

        private void openMultilineContextMenu()
        {
            // Refills the menu with one item per column, tagged with the column and checked for
            // the current sort column, then shows it at the pointer.
            contextMenuStripMultilineSortColumns.Items.Clear();
            foreach (DataGridColumn col in this.columns)
            {
                ToolStripMenuItem miNew = new ToolStripMenuItem(col.Text);
                miNew.Tag = col;
                miNew.Click += multilineColumnMenuItem_Click;
                if (col == sortColumn)
                {
                    miNew.Checked = true;
                }
                contextMenuStripMultilineSortColumns.Items.Add(miNew);
            }

            Cursor = Cursors.Default;
            contextMenuStripMultilineSortColumns.Show(Control.MousePosition);
        }

        private void multilineColumnMenuItem_Click(object sender, EventArgs e)
        {
            // Picking the checked column flips the order; another column becomes the sort column
            // in ascending order. With no sort column set only a repaint happens. SortChanged
            // receives the new column as both old and new.
            ToolStripMenuItem miColumn = sender as ToolStripMenuItem;
            if (miColumn != null)
            {
                SortOrder oldSortOrder = sortOrder;
                if (sortColumn != null)
                {
                    if (miColumn.Checked)
                    {
                        if (sortOrder == SortOrder.Ascending)
                        {
                            sortOrder = SortOrder.Descending;
                        }
                        else
                        {
                            sortOrder = SortOrder.Ascending;
                        }
                    }
                    else
                    {
                        sortOrder = SortOrder.Ascending;
                        sortColumn = (DataGridColumn)miColumn.Tag;
                    }

                    if (sortChanged != null)
                    {
                        sortChanged(this, new DataGridSortChangedEventArgs(sortColumn, oldSortOrder, sortColumn, sortOrder));
                    }
                }

                refreshColumnHeaderBackBuffer = true;
                InvalidateWithCheck();
            }
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            // Wheel scrolling by whole rows, ignored while editing. A delta of 120 with 3 scroll
            // lines gives 3 rows, moving the top row up by 3; a negative delta moves down. The
            // target is clamped to the last full page.
            if (currentOperation != DataGridOperation.CellEditing)
            {
                Int32 rowsToScroll = e.Delta * SystemInformation.MouseWheelScrollLines / 120;

                Int32 newScrollPosition = vScrollBar.Value - rowsToScroll;
                if (newScrollPosition < vScrollBar.Minimum)
                {
                    newScrollPosition = vScrollBar.Minimum;
                }
                else if (newScrollPosition > vScrollBar.Maximum - vScrollBar.LargeChange)
                {
                    newScrollPosition = Math.Min(vScrollBar.Maximum, vScrollBar.Maximum - vScrollBar.LargeChange + 1);
                    // Leaving the end of the content drops the partial offset.
                    if (vScrollBar.Maximum - vScrollBar.Value > vScrollBar.LargeChange)
                    {
                        verticalLineOffset = 0;
                    }
                }

                if (vScrollBar.Value != newScrollPosition)
                {
                    if (verticalLineOffset < 0 && newScrollPosition < vScrollBar.Value)
                    {
                        verticalLineOffset = 0;
                    }
                    else
                    {
                        // Rows that stay on screen can be copied instead of redrawn.
                        this.reuseScrollingRowsGraphics = true;
                    }
                    vScrollBar.Value = newScrollPosition;

                    this.InvalidateWithCheck();
                }
                else if (vScrollBar.Value == vScrollBar.Minimum)
                {
                    if (verticalLineOffset > 0)
                    {
                        verticalLineOffset = 0;
                        this.InvalidateWithCheck();
                    }
                }
            }
        }

        protected override Boolean ProcessDialogKey(Keys keyData)
        {
            // Navigation keys are handled here, before normal key events, and return true so they
            // go no further. Left and Right move the current cell between highlightable columns;
            // Up, Down, PageUp, PageDown, Home and End move the hover in hover mode, otherwise
            // focus and selection, committing any open edit first.
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Left:
                    if (currentOperation == DataGridOperation.CellSelected)
                    {
                        // Steps to the nearest column on the left that draws a highlight
                        // background, then scrolls it into view.
                        for (int i = columnIndexBeingSelected - 1; i >= 0; i--)
                        {
                            if (columns[i].DrawBackgroundWhenHighlighted)
                            {
                                columnIndexBeingSelected = i;
                                Invalidate(this.getRowBounds(focusedIndex));
                                break;
                            }
                        }
                        EnsureVisibleColumn(columnIndexBeingSelected);
                    }
                    return true;
                case Keys.Right:
                    if (currentOperation == DataGridOperation.CellSelected)
                    {
                        for (int i = columnIndexBeingSelected + 1; i < columns.Count; i++)
                        {
                            if (columns[i].DrawBackgroundWhenHighlighted)
                            {
                                columnIndexBeingSelected = i;
                                Invalidate(this.getRowBounds(focusedIndex));
                                break;
                            }
                        }
                        EnsureVisibleColumn(columnIndexBeingSelected);
                    }
                    return true;
                case Keys.Up:

                    if (hoverSelection)
                    {
                        if (hoveredIndex > 0)
                        {
                            hoveredIndex--;
                            if (EnsureVisible() == false)
                            {
                                Invalidate(getRowBounds(hoveredIndex));
                                Invalidate(getRowBounds(hoveredIndex + 1));
                            }
                            else
                            {
                                this.reuseScrollingRowsGraphics = true;
                            }
                        }
                    }
                    else
                    {
                        if (focusedIndex > 0)
                        {
                            if (currentOperation == DataGridOperation.CellEditing)
                            {
                                saveCurrentlyEditedValue();
                            }

                            // Up: a plain move selects only the new row and makes it the anchor;
                            // Ctrl moves focus only; Shift extends the range from the anchor.
                            focusedIndex--;

                            if (ModifierKeys == Keys.Shift && multiSelect)
                            {
                                // Repeated Shift+Up: above the anchor the new row is added,
                                // otherwise the row below it is removed, so the range grows or
                                // shrinks by one.
                                if (lastKeyDownData == keyData)
                                {
                                    if (focusedIndex < selectionMark)
                                    {
                                        if (!selectedIndices.Contains(focusedIndex))
                                        {
                                            selectedIndices.Add(focusedIndex);
                                        }
                                    }
                                    else
                                    {
                                        selectedIndices.Remove(focusedIndex + 1);
                                    }
                                }
                                else
                                {
                                    setSelectionRange(focusedIndex);
                                }
                            }
                            else if (ModifierKeys == Keys.Control && multiSelect)
                            {
                                Invalidate(getRowBounds(focusedIndex));
                                Invalidate(getRowBounds(focusedIndex + 1));
                            }
                            else
                            {
                                clearSelectedIndicesAndTagDirtyRows();
                                selectedIndices.Add(focusedIndex);
                                selectionMark = focusedIndex;
                            }

                            if (EnsureVisible() == false)
                            {
                                Invalidate(getRowBounds(focusedIndex));
                                Invalidate(getRowBounds(focusedIndex + 1));
                            }
                            else
                            {
                                // When the view scrolled, the item that just left at the bottom is
                                // dropped from the cache.
                                if (cacheVisibleItems)
                                {
                                    if (VisibleRowsCount > 0)
                                    {
                                        if (listCachedItems.Contains(dataSource[vScrollBar.Value + VisibleRowsCount - 1]))
                                        {
                                            listCachedItems.Remove(dataSource[vScrollBar.Value + VisibleRowsCount - 1]);
                                        }
                                    }
                                }

                                // Scrolling by key aligns rows again and lets drawCells reuse the
                                // rows still on screen.
                                verticalLineOffset = 0;
                                this.reuseScrollingRowsGraphics = true;
                            }
                            // Shift moves repaint at once, so the changing range is seen while the
                            // key repeats.
                            if (ModifierKeys == Keys.Shift)
                            {
                                this.Refresh();
                            }
                            if (focusedIndexChanged != null)
                            {
                                focusedIndexChanged(this, EventArgs.Empty);
                            }
                        }
                    }

                    // Stored with modifiers, so the next Shift+Up is recognised as a repeat.
                    lastKeyDownData = keyData;
                    return true;
                case Keys.Down:

                    if (hoverSelection)
                    {
                        if (hoveredIndex < rowCount - 1)
                        {
                            hoveredIndex++;
                            if (EnsureVisible() == false)
                            {
                                Invalidate(getRowBounds(hoveredIndex));
                                Invalidate(getRowBounds(hoveredIndex - 1));
                            }
                            else
                            {
                                this.reuseScrollingRowsGraphics = true;
                            }
                        }
                    }
                    else
                    {
                        if (focusedIndex < rowCount - 1)
                        {
                            if (currentOperation == DataGridOperation.CellEditing)
                            {
                                saveCurrentlyEditedValue();
                            }

                            // Down mirrors Up: plain, Ctrl and Shift behave the same way in the
                            // other direction.
                            focusedIndex++;

                            if (ModifierKeys == Keys.Shift && multiSelect)
                            {
                                if (lastKeyDownData == keyData)
                                {
                                    if (focusedIndex > selectionMark)
                                    {
                                        if (!selectedIndices.Contains(focusedIndex))
                                        {
                                            selectedIndices.Add(focusedIndex);
                                        }
                                    }
                                    else
                                    {
                                        selectedIndices.Remove(focusedIndex - 1);
                                    }
                                }
                                else
                                {
                                    setSelectionRange(focusedIndex);
                                }
                            }
                            else if (ModifierKeys == Keys.Control && multiSelect)
                            {
                                Invalidate(getRowBounds(focusedIndex));
                                Invalidate(getRowBounds(focusedIndex - 1));
                            }
                            else
                            {
                                clearSelectedIndicesAndTagDirtyRows();
                                selectedIndices.Add(focusedIndex);
                                selectionMark = focusedIndex;
                            }

                            if (EnsureVisible() == false)
                            {
                                Invalidate(getRowBounds(focusedIndex));
                                Invalidate(getRowBounds(focusedIndex - 1));
                            }
                            else
                            {
                                // When the view scrolled, the item that just left at the top is
                                // dropped from the cache.
                                if (cacheVisibleItems)
                                {
                                    if (vScrollBar.Value > 0)
                                    {
                                        if (listCachedItems.Contains(dataSource[vScrollBar.Value - 1]))
                                        {
                                            listCachedItems.Remove(dataSource[vScrollBar.Value - 1]);
                                        }
                                    }
                                }

                                this.reuseScrollingRowsGraphics = true;
                            }
                            if (ModifierKeys == Keys.Shift)
                            {
                                this.Refresh();
                            }
                            if (focusedIndexChanged != null)
                            {
                                focusedIndexChanged(this, EventArgs.Empty);
                            }
                        }
                    }

                    lastKeyDownData = keyData;
                    return true;
                case Keys.PageUp:

                    if (hoverSelection)
                    {
                        if (hoveredIndex > 0)
                        {
                            // Page moves go by the number of whole visible rows, clamped to the
                            // first row.
                            Int32 index = hoveredIndex - VisibleRowsCount;
                            if (index < 0)
                            {
                                index = 0;
                            }
                            hoveredIndex = index;
                            if (EnsureVisible() == true)
                            {
                                Invalidate();
                            }
                        }
                    }
                    else
                    {
                        Int32 index;
                        if (focusedIndex > 0)
                        {
                            Int32 oldFocusedIndex = focusedIndex;
                            index = focusedIndex - VisibleRowsCount;

                            if (index < 0)
                            {
                                index = 0;
                                verticalLineOffset = 0;
                            }

                            if (currentOperation == DataGridOperation.CellEditing)
                            {
                                saveCurrentlyEditedValue();
                            }

                            if (cacheVisibleItems)
                            {
                                if (focusedIndex > VisibleRowsCount)
                                {
                                    listCachedItems.Clear();
                                }
                            }

                            focusedIndex = index;

                            if (ModifierKeys == Keys.Shift && multiSelect)
                            {
                                if (lastKeyDownData == keyData)
                                {
                                    // Repeated Shift+PageUp: rows up to the anchor are added, rows
                                    // past the anchor are removed except the new focus.
                                    for (Int32 i = index; i <= oldFocusedIndex; i++)
                                    {
                                        if (i <= selectionMark)
                                        {
                                            if (!selectedIndices.Contains(i))
                                            {
                                                selectedIndices.Add(i);
                                            }
                                        }
                                        else if (i != index)
                                        {
                                            selectedIndices.Remove(i);
                                        }
                                    }
                                }
                                else
                                {
                                    setSelectionRange(focusedIndex);
                                }
                            }
                            else if (ModifierKeys != Keys.Control)
                            {
                                // Without Shift or Ctrl the new row becomes the only selection and
                                // the anchor.
                                selectionMark = focusedIndex;
                                clearSelectedIndicesAndTagDirtyRows();
                                selectedIndices.Add(index);
                                Invalidate();
                            }

                            if (EnsureVisible() == true)
                            {
                                verticalLineOffset = 0;
                                this.Invalidate();
                            }
                            if (ModifierKeys == Keys.Shift && multiSelect)
                            {
                                this.Refresh();
                            }
                            else
                            {
                                this.InvalidateWithCheck();
                            }
                            if (focusedIndexChanged != null)
                            {
                                focusedIndexChanged(this, EventArgs.Empty);
                            }
                        }
                    }
                    lastKeyDownData = keyData;
                    return true;
                case Keys.PageDown:

                    if (hoverSelection)
                    {
                        if (hoveredIndex < rowCount - 1)
                        {
                            Int32 index = hoveredIndex + VisibleRowsCount;

                            if (index >= rowCount)
                            {
                                index = rowCount - 1;
                            }
                            hoveredIndex = index;
                            if (EnsureVisible() == true)
                            {
                                Invalidate();
                            }
                        }
                    }
                    else
                    {
                        Int32 index;
                        if (focusedIndex < rowCount - 1)
                        {
                            Int32 oldFocusedIndex = focusedIndex;
                            // Clamped to the last row.
                            index = focusedIndex + VisibleRowsCount;

                            if (index >= rowCount)
                            {
                                index = rowCount - 1;
                            }

                            if (currentOperation == DataGridOperation.CellEditing)
                            {
                                saveCurrentlyEditedValue();
                            }

                            if (cacheVisibleItems)
                            {
                                if (focusedIndex < VisibleRowsCount - VisibleRowsCount)
                                {
                                    listCachedItems.Clear();
                                }
                            }

                            focusedIndex = index;

                            if (ModifierKeys == Keys.Shift && multiSelect)
                            {
                                if (lastKeyDownData == keyData)
                                {
                                    for (Int32 i = index; i <= oldFocusedIndex; i++)
                                    {
                                        if (i > selectionMark)
                                        {
                                            if (!selectedIndices.Contains(i))
                                            {
                                                selectedIndices.Add(i);
                                            }
                                        }
                                        else
                                        {
                                            selectedIndices.Remove(i);
                                        }
                                    }
                                }
                                else
                                {
                                    setSelectionRange(focusedIndex);
                                }
                            }
                            else if (ModifierKeys != Keys.Control || !multiSelect)
                            {
                                selectionMark = focusedIndex;
                                clearSelectedIndicesAndTagDirtyRows();
                                selectedIndices.Add(index);
                                Invalidate();
                            }

                            if (EnsureVisible() == true)
                            {
                                Invalidate();
                            }
                            if (ModifierKeys == Keys.Shift && multiSelect)
                            {
                                this.Refresh();
                            }
                            else
                            {
                                this.InvalidateWithCheck();
                            }
                            if (focusedIndexChanged != null)
                            {
                                focusedIndexChanged(this, EventArgs.Empty);
                            }
                        }
                    }
                    return true;
                case Keys.Home:

                    if (hoverSelection)
                    {
                        if (hoveredIndex > 0)
                        {
                            hoveredIndex = 0;
                            if (EnsureVisible() == true)
                            {
                                Invalidate();
                            }
                        }
                    }
                    else
                    {
                        if (focusedIndex > 0)
                        {

                            if (cacheVisibleItems)
                            {
                                if (focusedIndex > VisibleRowsCount)
                                {
                                    listCachedItems.Clear();
                                }
                            }

                            if (currentOperation == DataGridOperation.CellEditing)
                            {
                                saveCurrentlyEditedValue();
                            }

                            // Home jumps to row 0 with the offset cleared.
                            verticalLineOffset = 0;
                            focusedIndex = 0;

                            if (ModifierKeys == Keys.Shift && multiSelect)
                            {
                                setSelectionRange(focusedIndex);
                            }
                            else if (ModifierKeys != Keys.Control || !multiSelect)
                            {
                                clearSelectedIndicesAndTagDirtyRows();
                                selectedIndices.Add(focusedIndex);
                                selectionMark = focusedIndex;

                                Invalidate();
                            }

                            if (EnsureVisible() == true)
                            {
                                verticalLineOffset = 0;
                                Invalidate();
                            }
                            this.InvalidateWithCheck();
                            if (focusedIndexChanged != null)
                            {
                                focusedIndexChanged(this, EventArgs.Empty);
                            }
                        }
                    }
                    return true;
                case Keys.End:

                    if (hoverSelection)
                    {
                        if (hoveredIndex < rowCount - 1)
                        {
                            hoveredIndex = rowCount - 1;
                            if (EnsureVisible() == true)
                            {
                                Invalidate();
                            }
                        }
                    }
                    else
                    {
                        if (focusedIndex < rowCount - 1)
                        {
                            if (currentOperation == DataGridOperation.CellEditing)
                            {
                                saveCurrentlyEditedValue();
                            }

                            if (cacheVisibleItems)
                            {
                                if (focusedIndex < rowCount - 1 - VisibleRowsCount)
                                {
                                    listCachedItems.Clear();
                                }
                            }

                            // End jumps to the last row.
                            focusedIndex = rowCount - 1;

                            if (ModifierKeys == Keys.Shift && multiSelect)
                            {
                                setSelectionRange(focusedIndex);
                            }
                            else if (ModifierKeys != Keys.Control || !multiSelect)
                            {
                                clearSelectedIndicesAndTagDirtyRows();
                                selectedIndices.Add(focusedIndex);
                                selectionMark = focusedIndex;
                                Invalidate();
                            }

                            if (EnsureVisible() == true)
                            {
                                // The offset is kept only when the view already shows the last
                                // page.
                                if ((vScrollBar.Maximum - vScrollBar.Value) > vScrollBar.LargeChange)
                                {
                                    verticalLineOffset = 0;
                                }
                                Invalidate();
                            }
                            this.InvalidateWithCheck();
                            if (focusedIndexChanged != null)
                            {
                                focusedIndexChanged(this, EventArgs.Empty);
                            }
                        }
                    }
                    return true;
            }

            return base.ProcessDialogKey(keyData);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // Letters and digits: on a current cell of an editable column in an editable grid,
            // editing starts with the typed character as the new text; otherwise, with letter
            // lookup on, the grid jumps to the first matching row.
            if (Char.IsLetterOrDigit(e.KeyChar))
            {
                if (currentOperation == DataGridOperation.CellSelected && columnIndexBeingSelected >= 0 && focusedIndex >= 0 && columns[columnIndexBeingSelected].EditMode == EditModeType.Editable && editable)
                {
                    enterEditMode(columns[columnIndexBeingSelected], dataSource[focusedIndex], GetCellValue(columnIndexBeingSelected, dataSource[focusedIndex]), new Point(0, 0), e.KeyChar);
                }
                else if (useLetterLookup)
                {
                    // A pause of more than one second starts a new search string; faster typing
                    // extends it, so "b" then "r" searches for "br".
                    if (DateTime.Now > lastLetterLookup + new TimeSpan(0, 0, 0, 0, 1000))
                    {
                        letterLookupString = string.Empty + e.KeyChar;
                    }
                    else
                    {
                        letterLookupString += e.KeyChar;
                    }

                    letterLookupString = letterLookupString.ToLower();

                    lastLetterLookup = DateTime.Now;
                    Int32 index = -1;
                    if (sortColumn != null)
                    {
                        // Ascending: the first row whose sort-column text compares at or after the
                        // string with culture-aware comparison, so "brown" is found after "blue"
                        // for "br".
                        if (sortOrder == SortOrder.Ascending)
                        {
                            for (Int32 i = 0; i < RowCount; i++)
                            {
                                if (GetCellText(sortColumn.DisplayIndex, dataSource[i]).ToLower().CompareTo(letterLookupString) >= 0)
                                {
                                    index = i;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // Descending: scanning back from the end, the last row whose text
                            // compares at or before the string.
                            for (Int32 i = RowCount - 1; i > 0; i--)
                            {
                                if (GetCellText(sortColumn.DisplayIndex, dataSource[i]).ToLower().CompareTo(letterLookupString) <= 0)
                                {
                                    index = i;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without a sort column, the first column that shows text rather than
                        // images is searched from the top.
                        foreach (DataGridColumn column in columns)
                        {
                            if (!column.UseBindingImages)
                            {
                                for (Int32 i = 0; i < RowCount; i++)
                                {
                                    if (GetCellText(column.DisplayIndex, dataSource[i]).ToLower().CompareTo(letterLookupString) >= 0)
                                    {
                                        index = i;
                                        break;
                                    }
                                }
                                break;
                            }
                        }
                    }

                    if (index > -1)
                    {
                        // The match is hovered in hover mode; otherwise it is focused, selected
                        // alone and scrolled into view.
                        if (HoverSelection)
                        {
                            HoveredIndex = index;
                        }
                        else
                        {
                            FocusedIndex = index;
                            selectedIndices.Clear();
                            selectedIndices.Add(focusedIndex);
                            EnsureVisible();
                        }
                    }
                }
            }
            base.OnKeyPress(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // The Apps key or Shift+F10 shows the row menu at the pointer when a row is focused.
            if (e.KeyCode == Keys.Apps || (e.Shift && e.KeyCode == Keys.F10))
            {
                if (focusedIndex >= 0 && ContextMenuStrip != null)
                {
                    Cursor = Cursors.Default;
                    ContextMenuStrip.Show(Cursor.Position);
                    e.Handled = true;
                }
            }
            base.OnKeyDown(e);
        }

        internal void DisposeColumnHeaderBackBuffer()
        {
            // Drops the header bitmap; drawColumnHeaders allocates a new one at the current width
            // only when refreshColumnHeaderBackBuffer is set, so callers set that flag as well.
            if (bitmapColumnHeaderBackBuffer != null)
            {
                bitmapColumnHeaderBackBuffer.Dispose();
                bitmapColumnHeaderBackBuffer = null;
            }
        }

        internal void OnColumnsChanged()
        {
            // Keeps the current cell's column valid after columns are removed.
            if (columnIndexBeingSelected >= columns.Count)
            {
                columnIndexBeingSelected = columns.Count - 1;
            }
        }

        internal void OnColumnsBeforeChange()
        {
            // Commits an open edit before the columns change, because saving reads the column at
            // columnIndexBeingSelected.
            if (currentOperation == DataGridOperation.CellEditing)
            {
                saveCurrentlyEditedValue();
            }
        }

        protected override void OnResize(EventArgs e)
        {
            // Rebuilds size-dependent state: scrollbars from scratch, a paint buffer of the new
            // size, the header bitmap, multiline positions and, in fit-to-width mode, the column
            // widths. Returns early only when both width and height are zero.
            base.OnResize(e);

            if (Width <= 0 && Height <= 0)
            {
                return;
            }

            // Hidden first so refreshScrollbars decides visibility afresh for the new size.
            vScrollBar.Visible = false;

            if (useDoubleBuffering == true)
            {
                if (bufferedGraphics != null)
                {
                    bufferedGraphics.Dispose();
                    bufferedGraphics = null;
                }

                if (Width > 0 && Height > 0)
                {
                    bufferedGraphics = BufferedGraphicsManager.Current.Allocate(CreateGraphics(), new Rectangle(0, 0, this.Width, this.Height));
                }
            }

            refreshScrollbars();
            this.DisposeColumnHeaderBackBuffer();

            if (Width > 0)
            {
                if (showColumnHeader == true)
                {
                    refreshColumnHeaderBackBuffer = true;
                }
            }

            if (MultiLine)
            {
                if (refreshMultilineContentPosition != null)
                {
                    refreshMultilineContentPosition(this, new DataGridRefreshMultilineContentPositionsEventArgs(ContentWidth, DisplaySettingsManager.Instance.Scale(multilineHorizontalMargin), DisplaySettingsManager.Instance.Scale(multilineVerticalMargin), multilineMaxNumberOfLines, DisplaySettingsManager.Instance.Scale(multilineLineHeight)));
                }
                resortColumnForMultilineMode();
                InvalidateWithCheck();
            }

            // Fit-to-width: flexible columns at least the minimum wide are scaled by their share
            // of the space left after fixed columns; the last column takes what remains, at least
            // the minimum. With A at 200, fixed B at 100 and last C at 200 resized to 600: A =
            // round(500 * 200 / 400) = 250, B = 100, C = 600 - 350 = 250.
            if (automaticallyResizeColumnsToFit)
            {
                this.BeginUpdate();

                Int32 sumWidths = 0;
                Int32 sumFixedWidths = 0;

                foreach (DataGridColumn column in columns)
                {
                    if (!column.UseFixedWidth)
                    {
                        if (column.Width >= this.minimumColumnWidth)
                        {
                            sumWidths += column.Width;
                        }
                    }
                    else
                    {
                        sumFixedWidths += column.FixedWidth;
                    }
                }

                Int32 sumWidth = 0;
                foreach (DataGridColumn column in columns)
                {
                    if (column.DisplayIndex < columns.Count - 1)
                    {
                        if (!column.UseFixedWidth)
                        {
                            if (column.Width >= this.minimumColumnWidth)
                            {
                                Single ratio = (Single)column.Width / (Single)sumWidths;
                                column.Width = column.PreferredWidth = (Int32)Math.Round((totalAvailableSpace - sumFixedWidths) * ratio);
                            }
                            else
                            {
                                column.Width = column.PreferredWidth = minimumColumnWidth;
                            }
                        }
                        else
                        {
                            column.PreferredWidth = column.Width = column.FixedWidth;
                        }
                        sumWidth += column.Width;
                    }
                    else
                    {
                        column.PreferredWidth = column.Width = Math.Max(totalAvailableSpace - sumWidth, minimumColumnWidth);
                    }
                }

                if (currentOperation == DataGridOperation.CellEditing)
                {
                    repositionEditControl();
                }

                this.EndUpdate();
                // Preferred widths take the new widths, so later fits start from them.
                copyColumnWidthsToPreferedWidths();
            }
        }

        private Int32 calculateCurrentBottomSpaceSize()
        {
            // Height below the whole visible rows plus the offset, for example 326 - 17 * 17 + 0 =
            // 37; ScrollContent compares it between paints.
            Int32 space = this.Height - VisibleRowsCount * CurrentRowHeight + verticalLineOffset;
            return space;
        }

        public override Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                // The highlight font is rebuilt from the new font and the old one disposed.
                base.Font = value;

                if (fontHighlight != null)
                {
                    fontHighlight.Dispose();
                }
                fontHighlight = new Font(base.Font, highlightedFontStyle);
            }
        }

        private void selectedIndices_CollectionChanged(object sender, EventArgs e)
        {
            // Forwards index collection changes to the public event.
            OnSelectedIndicesChanged(e);
        }

        /// <summary>
        /// Handles SelectedIndicesCollection.CollectionChanged event.
        /// </summary>
        /// <param name="e"></param>
        public virtual void OnSelectedIndicesChanged(EventArgs e)
        {
            // Raises SelectedIndicesChanged with the arguments received.
            if (selectedIndicesChanged != null)
            {
                selectedIndicesChanged(this, e);
            }
        }

        private void clearSelectedIndicesAndTagDirtyRows()
        {
            // Invalidates the selected rows in view before clearing, so they repaint without
            // highlight.
            foreach (Int32 index in selectedIndices)
            {
                if (index >= vScrollBar.Value && index <= vScrollBar.Value + VisibleRowsCount + 1)
                {
                    Invalidate(getRowBounds(index));
                }
            }
            selectedIndices.Clear();
        }

        private void drawCells(Graphics g, Rectangle clipRectangle)
        {
            // Draws the body. If scrolling marked the last paint as reusable and the views
            // overlap, rows still on screen are first copied to their new place with BitBlt; then
            // every row whose rectangle meets the clip is drawn, one more than the whole visible
            // rows for the partial bottom row and one more again with a positive offset. Space
            // below the last row and right of the last column is filled with the background, since
            // the control is opaque.
            Int32 left;
            Int32 sum;

            Int32 itemIndex = 0;
            Int32 renderedRows = VisibleRowsCount + 1;
            Int32 rowWidth = this.rowWidth;

            lastUsedFont = this.Font;

            if (reuseScrollingRowsGraphics)
            {
                // Scrolling down by less than a page: the block that stays visible is copied up by
                // the scrolled rows' height.
                if (lastPaintingStartRowIndex < vScrollBar.Value && lastPaintingStartRowIndex + VisibleRowsCount > vScrollBar.Value)
                {
                    // scrolling down
                    IntPtr hdc = g.GetHdc();
                    Win32.BitBlt(hdc,
                                 0,
                                 ShownColumnHeaderHeight,
                                 this.ClientSize.Width,
                                 (VisibleRowsCount - (vScrollBar.Value - lastPaintingStartRowIndex) + 1) * CurrentRowHeight,
                                 hdc,
                                 0,
                                 ShownColumnHeaderHeight + ((vScrollBar.Value - lastPaintingStartRowIndex) * CurrentRowHeight),
                                 Win32.TernaryRasterOperations.SRCCOPY);
                    g.ReleaseHdc();
                }
                else if (lastPaintingStartRowIndex > vScrollBar.Value && lastPaintingStartRowIndex - vScrollBar.Value < VisibleRowsCount)
                {
                    // scrolling up
                    IntPtr hdc = g.GetHdc();
                    // Scrolling up: the block that stays visible is copied down.
                    Win32.BitBlt(hdc,
                                 0,
                                 ShownColumnHeaderHeight + (lastPaintingStartRowIndex - vScrollBar.Value + 1) * CurrentRowHeight,
                                 this.ClientSize.Width,
                                 (VisibleRowsCount - (lastPaintingStartRowIndex - vScrollBar.Value) + 2) * CurrentRowHeight - ShownColumnHeaderHeight,
                                 hdc,
                                 0,
                                 ShownColumnHeaderHeight + CurrentRowHeight,
                                 Win32.TernaryRasterOperations.SRCCOPY);
                    g.ReleaseHdc();
                }
            }

            if (verticalLineOffset > 0 && vScrollBar.Value > 0)
            {
                renderedRows++;
            }

            sum = ShownColumnHeaderHeight + (itemIndex) * CurrentRowHeight - verticalLineOffset;

            // Gradient brushes are shifted with the offset so each gradient lines up with its row.
            if (brushSelectedItem is LinearGradientBrush)
            {
                Matrix matrix = matrixRowElementary.Clone();
                matrix.Translate(0, -verticalLineOffset, MatrixOrder.Append);
                ((LinearGradientBrush)brushSelectedItem).Transform = matrix;
            }
            if (brushDisabledItem is LinearGradientBrush)
            {
                Matrix matrix = matrixRowElementary.Clone();
                matrix.Translate(0, -verticalLineOffset, MatrixOrder.Append);
                ((LinearGradientBrush)brushDisabledItem).Transform = matrix;
            }

            // A negative offset exposes part of the row above the top row, so that row is drawn
            // too.
            if (verticalLineOffset < 0 && vScrollBar.Value > 0)
            {
                left = -horizontalOffset;
                drawRowToGraphics(g, vScrollBar.Value - 1, left, sum - CurrentRowHeight, rowWidth, false);
            }

            // y starts at the header bottom minus the offset and advances one row height per row.
            for (Int32 itemPaintedIndex = vScrollBar.Value + itemIndex; itemPaintedIndex < RowCount && sum < this.Height && itemPaintedIndex <= vScrollBar.Value + renderedRows; sum += CurrentRowHeight, itemPaintedIndex++)
            {
                if (getRowBounds(itemPaintedIndex).IntersectsWith(clipRectangle))
                {
                    left = -horizontalOffset;
                    drawRowToGraphics(g, itemPaintedIndex, left, sum, rowWidth, false);
                }
            }

            // Fills below the last row.
            if (RowCount <= vScrollBar.Value + renderedRows)
            {
                g.FillRectangle(brushBackColor, new Rectangle(0, sum, this.Width, this.Height - sum));
            }

            Int32 contentWidth = ContentWidth;
            // Fills right of the content when the columns do not fill the view.
            if (!automaticallyResizeColumnsToFit && contentWidth - horizontalOffset < totalAvailableSpace)
            {
                g.FillRectangle(brushBackColor, new Rectangle((contentWidth - horizontalOffset), 0, totalAvailableSpace - (contentWidth - horizontalOffset), cellSpaceHeight + ShownColumnHeaderHeight));
            }
        }

        private void drawRowToGraphics(Graphics g, Int32 index, Int32 x, Int32 y, Int32 rowWidth, Boolean ignoreSelection)
        {
            // Draws one row at (x, y). In owner-draw mode only DrawRow is raised, in multiline
            // mode drawMultiLineRow lays it out; otherwise each column is drawn left to right with
            // its selection, background and font rules, followed by grid lines and the focus
            // rectangle. With ignoreSelection every cell is drawn as not selected.
            Rectangle clipBounds = new Rectangle(0, y, Math.Min(rowWidth, this.Width), CurrentRowHeight);
            Font font;
            Color fontColor;

            Object boundObject = null;
            if (dataSource != null)
            {
                boundObject = dataSource[index];
                if (cacheVisibleItems)
                {
                    if (!listCachedItems.Contains(boundObject))
                    {
                        listCachedItems.Add(boundObject);
                    }
                }

                // PropertyInfo lookups are refreshed lazily here, before the first value is read.
                if (refreshDataBindingInfos)
                {
                    refreshDataBindingProperties();
                }
            }

            if (ownerDraw)
            {
                if (drawRow != null)
                {
                    drawRow(this, new DataGridOwnerDrawRowEventArgs(this, g, clipBounds, clipBounds, index, selectedIndices.Contains(index), index == focusedIndex, getFontForBoundObject(boundObject), boundObject));
                }
            }
            else if (multiLine)
            {
                drawMultiLineRow(new DataGridOwnerDrawRowEventArgs(this, g, clipBounds, clipBounds, index, selectedIndices.Contains(index), index == focusedIndex, getFontForBoundObject(boundObject), boundObject));
            }
            else
            {
                font = getFontForBoundObject(boundObject);
                selectFont(g, font);
                lastUsedFont = font;

                // Cells that fail the test below are drawn in the selection or unfocused-selection
                // colors.
                Boolean isSelected = selectedIndices.Contains(index);

                Color fC;

                if (useBindingFontColorSelection)
                {
                    fC = getFontColorForBoundObject(boundObject);
                }
                else
                {
                    fC = this.ForeColor;
                }

                foreach (DataGridColumn column in columns)
                {
                    Rectangle bounds = new Rectangle(x, y, column.Width, CurrentRowHeight);
                    Rectangle clientBounds = new Rectangle(x + cellSpacing.Left, y + cellSpacing.Top, column.Width - cellSpacing.Left - cellSpacing.Right, CurrentRowHeight - cellSpacing.Top - cellSpacing.Bottom);
                    if (bounds.Right > 0 && bounds.Left < this.Width && dataSource != null)
                    {
                        Color backgroundColorToDraw;
                        Brush backgroundBrushToDraw;
                        // A cell is drawn as not selected when selection is ignored, the row is
                        // not selected (not hovered, in hover mode), its column does not draw a
                        // highlight background, or it is the current cell of the focused row
                        // without full-row select.
                        if (ignoreSelection || ((!hoverSelection && !isSelected || (hoverSelection && index != hoveredIndex))
                            || (!column.DrawBackgroundWhenHighlighted || (columnIndexBeingSelected == column.DisplayIndex && index == focusedIndex && !fullRowSelect))))
                        {
                            if (useBindingFontColorSelection)
                            {
                                fontColor = fC;
                            }
                            else
                            {
                                fontColor = column.ForeColor;
                            }

                            // A CellNeedBackgroundColor handler decides the color of every
                            // non-highlighted cell, and a new solid brush is created per cell for
                            // it.
                            if (cellNeedBackgroundColor != null)
                            {
                                DataGridCellNeedBackgroundColorEventArgs e = new DataGridCellNeedBackgroundColorEventArgs(index, column, boundObject);
                                cellNeedBackgroundColor(this, e);
                                backgroundColorToDraw = e.Color;
                                backgroundBrushToDraw = new SolidBrush(e.Color);
                            }
                            else
                            {
                                if (!useOddItemBackColor)
                                {
                                    backgroundColorToDraw = BackColor;
                                    backgroundBrushToDraw = brushBackColor;
                                }
                                else
                                {
                                    // Alternating colors by row index: even rows plain, odd rows
                                    // OddItemBackColor.
                                    backgroundColorToDraw = index % 2 == 0 ? BackColor : OddItemBackColor;
                                    backgroundBrushToDraw = index % 2 == 0 ? brushBackColor : brushOddBackColor;
                                }
                            }
                        }
                        else if (Focused)
                        {
                            // Highlighted cell while focused: the selection colors.
                            fontColor = selectedItemForeColor;
                            backgroundColorToDraw = selectedItemBackColor1;
                            backgroundBrushToDraw = brushSelectedItem;
                        }
                        else
                        {
                            // Highlighted cell without focus: the unfocused-selection background
                            // with the normal text color.
                            if (useBindingFontColorSelection)
                            {
                                fontColor = fC;
                            }
                            else
                            {
                                fontColor = column.ForeColor;
                            }
                            backgroundColorToDraw = disabledItemBackColor1;
                            backgroundBrushToDraw = brushDisabledItem;
                        }

                        // A DrawCell handler that sets Handled replaces the default content, but
                        // the background margins and the grid line are still drawn.
                        Boolean drawAfterEvent = true;
                        if (drawCell != null)
                        {
                            DrawDataGridCellEventArgs e = new DrawDataGridCellEventArgs(g, column, boundObject, bounds, clientBounds, index, selectedIndices.Contains(index), index == focusedIndex, backgroundBrushToDraw, fontColor, Font);
                            drawCell(this, e);
                            if (e.Handled)
                            {
                                drawAfterEvent = false;
                            }
                        }

                        // The cell under the edit control is filled completely; other cells only
                        // get their spacing margins filled here, because drawing the content fills
                        // the inside.
                        if (currentOperation == DataGridOperation.CellEditing && columnIndexBeingSelected == column.DisplayIndex && index == focusedIndex)
                        {
                            g.FillRectangle(backgroundBrushToDraw, bounds);
                        }
                        else
                        {
                            g.FillRectangle(backgroundBrushToDraw, new Rectangle(bounds.X, bounds.Y, bounds.Width, cellSpacing.Top));
                            g.FillRectangle(backgroundBrushToDraw, new Rectangle(bounds.X, bounds.Bottom - cellSpacing.Bottom, bounds.Width, cellSpacing.Bottom));
                            g.FillRectangle(backgroundBrushToDraw, new Rectangle(bounds.X, bounds.Y, cellSpacing.Left, bounds.Height));
                            g.FillRectangle(backgroundBrushToDraw, new Rectangle(bounds.Right - cellSpacing.Right, bounds.Y, cellSpacing.Right, bounds.Height));
                        }

                        if (showGrid)
                        {
                            g.DrawLine(penGrid, bounds.Right - 1, bounds.Top, bounds.Right - 1, bounds.Bottom);
                        }

                        if (drawAfterEvent)
                        {
                            // display content of the cell
                            if (column.UseBindingImages)
                            {
                                // Images: fill the inside, then place the image by the column's
                                // alignments, cropped to the cell.
                                g.FillRectangle(backgroundBrushToDraw, clientBounds);
                                Rectangle displayRectangle = new Rectangle();
                                Bitmap bitmap = GetCellImage(column.DisplayIndex, boundObject);
                                if (bitmap != null)
                                {
                                    Int32 displayRectangleWidth = Math.Min(clientBounds.Width, bitmap.Width);
                                    // horizontal align
                                    switch (column.ContentHorizontalAlign)
                                    {
                                        case HorizontalAlignment.Left:
                                            displayRectangle = new Rectangle(clientBounds.Left,
                                                                             clientBounds.Top,
                                                                             displayRectangleWidth,
                                                                             Math.Min(clientBounds.Height, bitmap.Height));
                                            break;
                                        case HorizontalAlignment.Right:
                                            displayRectangle = new Rectangle(clientBounds.Left + clientBounds.Width - displayRectangleWidth,
                                                                             clientBounds.Top,
                                                                             displayRectangleWidth,
                                                                             Math.Min(clientBounds.Height, bitmap.Height));
                                            break;
                                        case HorizontalAlignment.Center:
                                            // Centered horizontally in the leftover width.
                                            displayRectangle = new Rectangle(clientBounds.Left + ((clientBounds.Width - displayRectangleWidth) / 2),
                                                                             clientBounds.Top,
                                                                             displayRectangleWidth,
                                                                             Math.Min(clientBounds.Height, bitmap.Height));
                                            break;
                                    }

                                    Int32 displayRectangleHeight = Math.Min(clientBounds.Height, bitmap.Height);
                                    // vertical align
                                    switch (column.ContentVerticalAlign)
                                    {
                                        case VerticalAlignment.Top:
                                            displayRectangle = new Rectangle(displayRectangle.Left, clientBounds.Top, displayRectangle.Width, displayRectangleHeight);
                                            break;
                                        case VerticalAlignment.Bottom:
                                            displayRectangle = new Rectangle(displayRectangle.Left, clientBounds.Bottom - displayRectangleHeight, displayRectangle.Width, displayRectangleHeight);
                                            break;
                                        case VerticalAlignment.Center:
                                            // Centered vertically, never above the top.
                                            displayRectangle = new Rectangle(displayRectangle.Left, clientBounds.Top + Math.Max((clientBounds.Height - displayRectangleHeight) / 2, 0), displayRectangle.Width, displayRectangleHeight);
                                            break;
                                    }
                                    g.DrawImage(bitmap, displayRectangle, 0, 0, displayRectangle.Width, displayRectangle.Height, GraphicsUnit.Pixel);
                                }
                            }
                            else if (column.MasterDetailModeEnabled && column.MasterDetailComboOwnerDraw)
                            {
                                // Owner-drawn master-detail cells are drawn by
                                // MasterDetailComboOwnerDraw handlers.
                                if (masterDetailComboOwnerDraw != null)
                                {
                                    masterDetailComboOwnerDraw(this, new DataGridMasterDetailComboOwnerDrawEventArgs(column, g, clientBounds, GetCellValue(column.DisplayIndex, boundObject), fontColor, backgroundColorToDraw, backgroundBrushToDraw, isSelected, index == focusedIndex && columnIndexBeingSelected == column.DisplayIndex));
                                }
                            }
                            else
                            {
                                String textToDraw = GetCellText(column.DisplayIndex, boundObject);
                                // Solid backgrounds use the ExtTextOut path, other brushes the
                                // TextRenderer path.
                                if (backgroundBrushToDraw is SolidBrush)
                                {
                                    DrawCellWithWinAPI(g, textToDraw, clientBounds, fontColor, backgroundColorToDraw, column.ContentHorizontalAlign);
                                }
                                else
                                {
                                    DrawCellManually(g, textToDraw, font, clientBounds, fontColor, backgroundBrushToDraw, column.ContentHorizontalAlign);
                                }
                            }
                        }
                    }

                    x += column.Width;
                }

                // Horizontal grid line along the bottom of the row.
                if (showGrid)
                {
                    g.DrawLine(penGrid, 0, y + clipBounds.Height - 1, clipBounds.Width, y + clipBounds.Height - 1);
                }

                // Focus rectangle over the highlightable columns of the focused row, only while
                // focused and not in hover mode.
                if (index == focusedIndex && Focused && showFocusRectangle && !hoverSelection)
                {
                    Rectangle focusRectangle = getFocusRectangle();
                    ControlPaint.DrawFocusRectangle(g, new Rectangle(Math.Max(0, focusRectangle.X), clipBounds.Y, Math.Min(Width, focusRectangle.Width), clipBounds.Height), BackColor, focusRectangleColor);
                }
            }
        }

        public void DrawRowToGraphics(Graphics g, Int32 index, Int32 x, Int32 y)
        {
            // Public entry that draws one row as unselected onto any Graphics, selecting the
            // control font first.
            lastUsedFont = this.Font;
            selectFont(g, lastUsedFont);
            drawRowToGraphics(g, index, x, y, rowWidth, true);
        }

        private Rectangle getMultilineColumnBounds(DataGridColumn column, Int32 rowIndex)
        {
            // Recomputes the multiline layout of one line of a row the same way drawMultiLineRow
            // places content, and returns the requested column's rectangle. Columns without a
            // position, or a body with no visible rows, give an empty rectangle; rows outside the
            // view throw ArgumentException.
            if (column.MultiLineContentPosition == null || VisibleRowsCount <= 0)
            {
                return new Rectangle();
            }
            if (rowIndex < vScrollBar.Value || rowIndex > vScrollBar.Value + VisibleRowsCount)
            {
                throw new ArgumentException();
            }

            Rectangle rowBounds = this.getRowBounds(rowIndex);
            Int32 leftSum = 0;
            Int32 rightSum = 0;
            // Columns on the target's line are placed in sorted order: left-flowing ones from the
            // left, right-aligned ones from the right; the last one on a line stretches over what
            // is left.
            for (Int32 i = 0; i < columnsSortedForMultilineMode.Count; i++)
            {
                DataGridColumn c = columnsSortedForMultilineMode[i];
                if (c.MultiLineContentPosition != null && c.MultiLineContentPosition.RowIndex == column.MultiLineContentPosition.RowIndex)
                {
                    DataGridMultiLineContentPosition contentPosition = c.MultiLineContentPosition;
                    Rectangle colBounds;
                    Int32 colWidth;
                    String cellText = String.Empty;
                    if (!c.UseBindingImages)
                    {
                        cellText = this.GetCellText(c.DisplayIndex, this.dataSource[rowIndex]);
                    }

                    if (contentPosition.AutoSize)
                    {
                        if (c.UseBindingImages)
                        {
                            Bitmap bitmap = this.GetCellImage(c.DisplayIndex, this.dataSource[rowIndex]);
                            colWidth = (bitmap == null) ? 0 : bitmap.Width;
                        }
                        else
                        {
                            colWidth = Math.Min(TextRenderer.MeasureText(cellText, this.Font, new Size(Int32.MaxValue, Int32.MaxValue), TextFormatFlags.NoPrefix).Width, rowBounds.Width - leftSum - rightSum);
                        }
                    }
                    else
                    {
                        colWidth = contentPosition.Width;
                    }
                    if (contentPosition.TextFlags != TextFormatFlags.Right)
                    {
                        colBounds = new Rectangle(
                            rowBounds.X + contentPosition.Margin.Left + leftSum,
                            rowBounds.Y + contentPosition.Margin.Top + DisplaySettingsManager.Instance.Scale(multilineLineHeight) * contentPosition.RowIndex,
                            colWidth,
                            DisplaySettingsManager.Instance.Scale(multilineLineHeight));
                    }
                    else
                    {
                        colBounds = new Rectangle(
                            rowBounds.Right - contentPosition.Margin.Right - rightSum - colWidth,
                            rowBounds.Y + contentPosition.Margin.Top + DisplaySettingsManager.Instance.Scale(multilineLineHeight) * contentPosition.RowIndex,
                            colWidth,
                            DisplaySettingsManager.Instance.Scale(multilineLineHeight));
                    }

                    if (i == columnsSortedForMultilineMode.Count - 1 || contentPosition.RowIndex < columnsSortedForMultilineMode[i + 1].MultiLineContentPosition.RowIndex)
                    {
                        colBounds.Width = Math.Max(rowBounds.Width - leftSum - rightSum, 0);
                        leftSum = rightSum = 0;
                    }
                    else if (colWidth > 0)
                    {
                        if (contentPosition.TextFlags != TextFormatFlags.Right)
                        {
                            leftSum += colWidth + contentPosition.Margin.Right;
                        }
                        else
                        {
                            rightSum += colWidth + contentPosition.Margin.Left;
                        }
                    }

                    if (c.Name == column.Name)
                    {
                        return colBounds;
                    }
                }
            }
            return new Rectangle();
        }

        private void drawMultiLineRow(DataGridOwnerDrawRowEventArgs e)
        {
            // Draws a multiline row: background by selection, focus and odd/even row, an optional
            // separator, the focus rectangle, then each positioned column's text or image on its
            // line.
            Rectangle fullBounds = e.Bounds;
            Brush cellBackgroundBrush;
            // With focus, selected rows use the selection brush; without focus they use the
            // unfocused-selection brush.
            if (Focused)
            {
                if (e.IsSelected)
                {
                    cellBackgroundBrush = brushSelectedItem;
                }
                else if (!useOddItemBackColor)
                {
                    cellBackgroundBrush = brushBackColor;
                }
                else
                {
                    cellBackgroundBrush = e.RowIndex % 2 == 0 ? brushBackColor : brushOddBackColor;
                }
            }
            else if (e.IsSelected)
            {
                if (Focused)
                {
                    cellBackgroundBrush = brushSelectedItem;
                }
                else
                {
                    cellBackgroundBrush = brushDisabledItem;
                }
            }
            else if (!useOddItemBackColor)
            {
                cellBackgroundBrush = brushBackColor;
            }
            else
            {
                cellBackgroundBrush = e.RowIndex % 2 == 0 ? brushBackColor : brushOddBackColor;
            }

            e.Graphics.FillRectangle(cellBackgroundBrush, fullBounds);

            if (showGridInMultilineMode)
            {
                e.Graphics.DrawLine(SystemPens.ControlDark, new Point(e.Bounds.Left, e.Bounds.Bottom - 2), new Point(e.Bounds.Right, e.Bounds.Bottom - 2));
                e.Graphics.DrawLine(SystemPens.ControlLight, new Point(e.Bounds.Left, e.Bounds.Bottom - 1), new Point(e.Bounds.Right, e.Bounds.Bottom - 1));
            }

            if (base.Focused && e.IsFocused && showFocusRectangle)
            {
                ControlPaint.DrawFocusRectangle(e.Graphics, fullBounds, BackColor, focusRectangleColor);
            }

            // draw content
            Int32 leftSum = 0;
            Int32 rightSum = 0;
            for (Int32 i = 0; i < columnsSortedForMultilineMode.Count; i++)
            {
                DataGridColumn column = columnsSortedForMultilineMode[i];
                if (column.MultiLineContentPosition != null)
                {
                    DataGridMultiLineContentPosition contentPosition = column.MultiLineContentPosition;
                    Rectangle cellBounds;
                    Int32 columnWidth;
                    String cellText = String.Empty;

                    if (!column.UseBindingImages)
                    {
                        cellText = e.GetCellText(column);
                    }

                    if (contentPosition.AutoSize)
                    {
                        if (column.UseBindingImages)
                        {
                            Bitmap bitmap = e.GetCellImage(column);
                            columnWidth = (bitmap == null) ? 0 : bitmap.Width;
                        }
                        else
                        {
                            columnWidth = Math.Min(TextRenderer.MeasureText(cellText, e.Font, new Size(Int32.MaxValue, Int32.MaxValue), TextFormatFlags.NoPrefix).Width, e.ClientBounds.Width - leftSum - rightSum);
                        }
                    }
                    else
                    {
                        columnWidth = contentPosition.Width;
                    }

                    if (contentPosition.TextFlags != TextFormatFlags.Right)
                    {
                        cellBounds = new Rectangle(e.ClientBounds.X + contentPosition.Margin.Left + leftSum,
                                                   e.ClientBounds.Y + contentPosition.Margin.Top + DisplaySettingsManager.Instance.Scale(multilineLineHeight) * contentPosition.RowIndex,
                                                   columnWidth,
                                                   DisplaySettingsManager.Instance.Scale(multilineLineHeight));
                    }
                    else
                    {
                        cellBounds = new Rectangle(e.ClientBounds.Right - contentPosition.Margin.Right - rightSum - columnWidth,
                                                   e.ClientBounds.Y + contentPosition.Margin.Top + DisplaySettingsManager.Instance.Scale(multilineLineHeight) * contentPosition.RowIndex,
                                                   columnWidth,
                                                   DisplaySettingsManager.Instance.Scale(multilineLineHeight));
                    }

                    // The last column of a line takes the remaining width and resets the running
                    // sums for the next line.
                    if (i == columnsSortedForMultilineMode.Count - 1 || contentPosition.RowIndex < columnsSortedForMultilineMode[i + 1].MultiLineContentPosition.RowIndex)
                    {
                        cellBounds.Width = Math.Max(e.ClientBounds.Width - leftSum - rightSum, 0);
                        leftSum = rightSum = 0;
                    }
                    else if (columnWidth > 0)
                    {
                        // Otherwise the running sum on its side grows by its width and margin,
                        // moving the next column inward.
                        if (contentPosition.TextFlags != TextFormatFlags.Right)
                        {
                            leftSum += columnWidth + contentPosition.Margin.Right;
                        }
                        else
                        {
                            rightSum += columnWidth + contentPosition.Margin.Left;
                        }
                    }

                    if (column.UseBindingImages)
                    {
                        Bitmap bitmap = e.GetCellImage(column);
                        if (bitmap != null)
                        {
                            e.Graphics.DrawImage(bitmap, new Rectangle(cellBounds.X, cellBounds.Y, bitmap.Width, bitmap.Height), new Rectangle(0, 0, bitmap.Width, bitmap.Height), GraphicsUnit.Pixel);
                        }
                    }
                    else
                    {
                        Color foreColor;
                        // Selected rows in a focused grid use the selection text color, other rows
                        // the position's own color.
                        if (base.Focused && e.IsSelected)
                        {
                            foreColor = selectedItemForeColor;
                        }
                        else
                        {
                            foreColor = contentPosition.Color;
                        }

                        // One line with an ellipsis when the text does not fit.
                        if (cellBounds.Width > 0)
                        {
                            TextRenderer.DrawText(e.Graphics, cellText, e.Font, cellBounds, foreColor, contentPosition.TextFlags | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine);
                        }
                    }
                }
            }
        }

        private static Int32 compareColumnsByMultilineOrder(DataGridColumn col1, DataGridColumn col2)
        {
            // Sort order for multiline layout: columns without a position first, then by line,
            // then by horizontal position.
            if (col1 == null || col1.MultiLineContentPosition == null)
            {
                if (col2 == null || col2.MultiLineContentPosition == null)
                {
                    return 0;
                }
                else
                {
                    return -1;
                }
            }
            else if (col2 == null || col2.MultiLineContentPosition == null)
            {
                return 1;
            }

            if (col1.MultiLineContentPosition.RowIndex < col2.MultiLineContentPosition.RowIndex)
            {
                return -1;
            }
            else if (col1.MultiLineContentPosition.RowIndex > col2.MultiLineContentPosition.RowIndex)
            {
                return 1;
            }
            else
            {
                return col1.MultiLineContentPosition.XPosition.CompareTo(col2.MultiLineContentPosition.XPosition);
            }
        }

        private Rectangle getFocusRectangle()
        {
            // The focus rectangle spans from the first to the last column that draws a highlight
            // background. With widths 20, 100, 100 and 30 and only the middle two highlightable, x
            // = 20 and width = 250 - 30 - 20 = 200.
            Int32 focusRectangleX = 0, focusRectangleWidth = 0;
            foreach (DataGridColumn column in columns)
            {
                if (column.DrawBackgroundWhenHighlighted)
                {
                    break;
                }
                focusRectangleX += column.Width;
            }

            for (Int32 i = columns.Count - 1; i >= 0; i--)
            {
                if (columns[i].DrawBackgroundWhenHighlighted)
                {
                    break;
                }
                focusRectangleWidth += columns[i].Width;
            }

            return new Rectangle(focusRectangleX - horizontalOffset,
                                 0,
                                 ContentWidth - focusRectangleWidth - focusRectangleX,
                                 CurrentRowHeight);
        }

        private String dateTimeToString(DateTime time)
        {
            // Text for the "[smart]" format: times today show the short time, other dates this
            // year the culture's month-day pattern, older dates the short date. DateTime.MinValue
            // gives empty text.
            DateTime localTime = time.ToLocalTime();
            DateTime today = DateTime.Now;
            if (time == DateTime.MinValue)
            {
                return string.Empty;
            }

            if (localTime.Date == today.Date)
            {
                return localTime.ToString("t");
            }

            if (localTime.Date.Year == today.Year)
            {
                string format = CultureInfo.CurrentCulture.DateTimeFormat.MonthDayPattern;

                // One specific month-day pattern is swapped for a variant with a period after the
                // day.
                if (format.Equals("dd MMMM"))
                {
                    format = "d. MMMM";
                }

                return localTime.ToString(format);
            }
            else
            {
                return localTime.ToString("d");
            }
        }

        private Font getFontForBoundObject(Object boundObject)
        {
            // Highlight font when the bound property is true, otherwise the normal font; the
            // property must be a bool, or the cast throws.
            if (bindingFontSelectionPropertyInfo != null)
            {
                if (fontHighlight == null)
                {
                    fontHighlight = new Font(Font, highlightedFontStyle);
                }
                return (bool)bindingFontSelectionPropertyInfo.GetValue(boundObject, null) ? fontHighlight : Font;
            }
            return Font;
        }

        private Color getFontColorForBoundObject(Object boundObject)
        {
            // Row text color from the bound property, through the cached PropertyInfo or, when
            // that is null, a path walk; null gives ForeColor. The value must be a Color.
            if (useBindingFontColorSelection)
            {
                if (bindingFontColorSelectionPropertyInfo != null)
                {
                    object value = bindingFontColorSelectionPropertyInfo.GetValue(boundObject, null);
                    if (value == null)
                    {
                        return ForeColor;
                    }
                    else
                    {
                        return (Color)value;
                    }
                }
                else
                {
                    object value = getPropertyValue(boundObject, bindingFontColorSelectionProperty);
                    if (value == null)
                    {
                        return ForeColor;
                    }
                    else
                    {
                        return (Color)value;
                    }
                }
            }

            return ForeColor;
        }

        private void drawDefaultColumnHeader(DrawDataGridColumnHeaderEventArgs e)
        {
            // Default header painting: a vertical gradient (reversed while pressed), a raised
            // border, then either the multiline sort caption or the column's image and/or text,
            // and the sort arrow. Zero-width headers are skipped.
            Rectangle bounds = e.Bounds;

            if (bounds.Width == 0)
            {
                return;
            }

            // Reads as (!multiLine and this is the pressed column) or the multiline header is
            // pressed.
            if (!multiLine && e.Column.DisplayIndex == columnIndexBeingClicked || multilineHeaderBeingClicked)
            {
                using (LinearGradientBrush headerBrush = new LinearGradientBrush(e.Bounds, headerBackColor1, headerBackColor2, LinearGradientMode.Vertical))
                {
                    e.Graphics.FillRectangle(headerBrush, e.Bounds);
                }
            }
            else
            {
                using (LinearGradientBrush headerBrush = new LinearGradientBrush(e.Bounds, headerBackColor2, headerBackColor1, LinearGradientMode.Vertical))
                {
                    e.Graphics.FillRectangle(headerBrush, e.Bounds);
                }
            }

            ControlPaint.DrawBorder3D(e.Graphics, e.Bounds, Border3DStyle.RaisedInner);

            // Multiline header: one caption naming the sort column and order.
            if (multiLine)
            {
                TextFormatFlags flags = TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter | TextFormatFlags.WordEllipsis;
                // A multiline header shows one caption, naming the sort column and order. With no
                // sort column set, the column name is left empty.
                String displayString = String.Format(MailClient.Resources.UI.Controls_base.MultilineSortedBy, sortColumn != null ? sortColumn.Text : String.Empty, (sortOrder == SortOrder.Ascending) ? MailClient.Resources.UI.Controls_base.SortOrderAscending : MailClient.Resources.UI.Controls_base.SortOrderDescending);

                // Half a space's width is used as horizontal padding on each side.
                Size textSize = TextRenderer.MeasureText(" ", Font, new Size(Int32.MaxValue, Int32.MaxValue), TextFormatFlags.NoPrefix);
                Int32 columnPadding = textSize.Width;

                Rectangle clientArea = Rectangle.Inflate(e.Bounds, -(columnPadding / 2), 0);
                TextRenderer.DrawText(e.Graphics, displayString, Font, clientArea, headerForeColor, flags);
                return;
            }
            else
            {
                // Image first, centered unless left-aligned, clamped to the inner bounds.
                if (e.Column.DisplayMode == DataGridColumn.DisplayModeType.ImageOnly || (e.Column.DisplayMode == DataGridColumn.DisplayModeType.ImageAndText && e.Column.Image != null))
                {
                    HorizontalAlignment alignment = e.Column.HorizontalAlign;
                    Rectangle imageDisplayRectangle;
                    Int32 y, x;
                    switch (alignment)
                    {
                        case HorizontalAlignment.Left:
                            y = Math.Max(e.ClientBounds.Y, e.ClientBounds.Y + ((e.Bounds.Height - e.Column.Image.Height) / 2));
                            imageDisplayRectangle = new Rectangle(e.ClientBounds.Left, y, Math.Min(e.ClientBounds.Width, e.Column.Image.Width), Math.Min(e.ClientBounds.Height, e.Column.Image.Height));
                            break;
                        default:
                            x = Math.Max(e.ClientBounds.Left, e.Bounds.X + ((e.Bounds.Width - e.Column.Image.Width) / 2));
                            y = Math.Max(e.ClientBounds.Y, e.ClientBounds.Y + ((e.Bounds.Height - e.Column.Image.Height) / 2));
                            imageDisplayRectangle = new Rectangle(x, y, Math.Min(e.ClientBounds.Width, e.Column.Image.Width), Math.Min(e.ClientBounds.Height, e.Column.Image.Height));
                            break;
                    }
                    // draw image
                    e.Graphics.DrawImage(e.Column.Image, imageDisplayRectangle, 0, 0, imageDisplayRectangle.Width, imageDisplayRectangle.Height, GraphicsUnit.Pixel);
                }

                if (e.Column.DisplayMode == DataGridColumn.DisplayModeType.TextOnly || e.Column.DisplayMode == DataGridColumn.DisplayModeType.ImageAndText)
                {
                    TextFormatFlags flags = e.Column.HorizontalAlign == HorizontalAlignment.Center ? TextFormatFlags.HorizontalCenter : (e.Column.HorizontalAlign == HorizontalAlignment.Left) ? TextFormatFlags.Left : TextFormatFlags.Right;
                    flags |= TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter | TextFormatFlags.WordEllipsis;
                    String displayString = e.Column.Text;
                    Size textSize = TextRenderer.MeasureText(" ", Font, new Size(Int32.MaxValue, Int32.MaxValue), TextFormatFlags.NoPrefix);
                    Int32 columnPadding = textSize.Width;

                    Rectangle clientArea = Rectangle.Inflate(e.Bounds, -(columnPadding / 2), 0);
                    TextRenderer.DrawText(e.Graphics, displayString, Font, clientArea, headerForeColor, flags);
                }
            }

            if (sortColumn != null && e.Column.ShowSortArrow)
            {
                if (e.Column.DisplayIndex == sortColumn.DisplayIndex)
                {
                    // Arrow only when the header is wider than 1.5 times its height, drawn in a
                    // square at the right end. Height 20 gives padding -(13 / 2) = -6, so an 8 by
                    // 8 arrow.
                    if (e.Bounds.Width > (Int32)(e.Bounds.Height * 1.5))
                    {
                        Rectangle arrowRectangle = new Rectangle(e.Bounds.Right - e.Bounds.Height, e.Bounds.Top, e.Bounds.Height, e.Bounds.Height);
                        Int32 padding = -Math.Max(0, (e.Bounds.Height - 7) / 2);
                        arrowRectangle.Inflate(padding, padding);
                        paintTriangle(e.Graphics, arrowRectangle, sortOrder == SortOrder.Ascending, SystemBrushes.Control, SystemPens.AppWorkspace, SystemPens.Window, SystemPens.AppWorkspace, true);
                    }
                }
            }
        }

        private bool isSomeChildControlFocused
        {
            get
            {
                // True while any child, such as the edit control or a scrollbar, has focus.
                foreach (Control control in Controls)
                {
                    if (control.Focused)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public override Boolean Focused
        {
            get
            {
                // The grid counts as focused while a child has focus, so rows keep their focused
                // colors during editing.
                if (base.Focused || isSomeChildControlFocused)
                {
                    return true;
                }

                return false;
            }
        }

        private void paintTriangle(Graphics g, Rectangle bounds, Boolean up, Brush backBr, Pen backPen1, Pen backPen2, Pen backPen3, Boolean opaque)
        {
            // Draws a small triangle pointing up or down. Its width is 80% of the bounds rounded
            // up to even so the apex sits on a whole pixel: width 8 gives 6 with the apex at x +
            // 3.
            Point[] points = new Point[3];
            Int32 xOff = (Int32)(bounds.Width * 0.8); // must be an even number
            if (xOff % 2 == 1)
            {
                xOff++;
            }

            Int32 yOff = bounds.Height;

            if (up)
            {
                points[0] = new Point(bounds.X, bounds.Y + yOff);
                points[1] = new Point(bounds.X + xOff, bounds.Y + yOff);
                points[2] = new Point(bounds.X + xOff / 2, bounds.Y);
            }
            else
            {
                points[0] = new Point(bounds.X, bounds.Y);
                points[1] = new Point(bounds.X + xOff, bounds.Y);
                points[2] = new Point(bounds.X + xOff / 2, bounds.Y + yOff);
            }

            if (opaque)
            {
                g.FillPolygon(backBr, points);
            }

            g.DrawLine(backPen1, points[0], points[1]);
            g.DrawLine(backPen2, points[1], points[2]);
            g.DrawLine(backPen3, points[2], points[0]);
        }

        private void selectFont(Graphics g, Font f)
        {
            // Selects the font's GDI handle into the graphics' device context for ExtTextOut, then
            // deletes the handle.
            IntPtr hfont = f.ToHfont();
            Win32.SelectObject(g.GetHdc(), hfont);
            g.ReleaseHdc();
            Win32.DeleteObject(hfont);
        }

        private void drawColumnHeaders(Graphics g)
        {
            // Draws headers into the cached bitmap only when flagged, then copies it at
            // -horizontalOffset so headers scroll with the columns. Multiline mode draws one
            // header over the whole width with a null column. DrawColumnHeader handlers can take
            // over any header by setting Handled.
            if (refreshColumnHeaderBackBuffer)
            {
                if (bitmapColumnHeaderBackBuffer == null)
                {
                    bitmapColumnHeaderBackBuffer = new Bitmap(ContentWidth, ShownColumnHeaderHeight);
                }

                Graphics imgGraphics = Graphics.FromImage(bitmapColumnHeaderBackBuffer);
                imgGraphics.TextRenderingHint = TextRenderingHint.AntiAlias;
                imgGraphics.SmoothingMode = SmoothingMode.HighSpeed;
                if (multiLine)
                {
                    Boolean defaultPainting = true;
                    Rectangle bounds = new Rectangle(0, 0, ContentWidth, ShownColumnHeaderHeight);
                    Rectangle clientBounds = new Rectangle(bounds.Left + columnHeaderSpacing.Left, bounds.Top + columnHeaderSpacing.Top, bounds.Width - columnHeaderSpacing.Left - columnHeaderSpacing.Right, bounds.Height - columnHeaderSpacing.Top - columnHeaderSpacing.Bottom);
                    DrawDataGridColumnHeaderEventArgs e = new DrawDataGridColumnHeaderEventArgs(imgGraphics, null, bounds, clientBounds);
                    if (drawColumnHeader != null)
                    {
                        drawColumnHeader(this, e);
                        if (e.Handled)
                        {
                            defaultPainting = false;
                        }
                    }

                    if (defaultPainting)
                    {
                        drawDefaultColumnHeader(e);
                    }
                }
                else
                {
                    Int32 sx = 0;
                    foreach (DataGridColumn column in columns)
                    {
                        Boolean defaultPainting = true;
                        Rectangle bounds = new Rectangle(sx, 0, column.Width, ShownColumnHeaderHeight);
                        Rectangle clientBounds = new Rectangle(bounds.Left + columnHeaderSpacing.Left, bounds.Top + columnHeaderSpacing.Top, bounds.Width - columnHeaderSpacing.Left - columnHeaderSpacing.Right, bounds.Height - columnHeaderSpacing.Top - columnHeaderSpacing.Bottom);
                        DrawDataGridColumnHeaderEventArgs e = new DrawDataGridColumnHeaderEventArgs(imgGraphics, column, bounds, clientBounds);
                        if (drawColumnHeader != null)
                        {
                            drawColumnHeader(this, e);
                            if (e.Handled)
                            {
                                defaultPainting = false;
                            }
                        }
                        sx += column.Width;

                        if (defaultPainting)
                        {
                            drawDefaultColumnHeader(e);
                        }
                    }
                }

                imgGraphics.Dispose();
                refreshColumnHeaderBackBuffer = false;
            }

            g.DrawImageUnscaled(bitmapColumnHeaderBackBuffer, -horizontalOffset, 0);
        }

        internal void ResizeColumnsToFit()
        {
            // Fit-to-width: fixed columns get their fixed width, flexible ones a share of the rest
            // in proportion to preferred width. The running totals shrink as columns are assigned,
            // so rounding error passes to later columns, and the last flexible column finally
            // absorbs any remainder. Inside BeginUpdate only a flag is set, and the outermost
            // EndUpdate calls this again.
            if (automaticallyResizeColumnsToFit == true)
            {
                if (beginUpdateCounter > 0)
                {
                    resizeColumnsNeeded = true;
                    return;
                }

                Int32 sum = preferedContentWidth;
                Int32 available = totalAvailableSpace;

                BeginUpdate();

                foreach (DataGridColumn column in columns)
                {
                    if (column.UseFixedWidth)
                    {
                        column.Width = column.PreferredWidth = column.FixedWidth;
                        available -= column.Width;
                        sum -= column.FixedWidth;
                    }
                    else
                    {
                        Int32 a = column.PreferredWidth;
                        // With preferred widths 100, 200 and 200 and 600 pixels: 100 * 600 / 500 =
                        // 120, then 200 * 480 / 400 = 240, then 200 * 240 / 200 = 240.
                        column.Width = column.PreferredWidth = (Int32)Math.Round((Single)(a * available) / (sum == 0 ? 1 : sum));
                        available -= column.Width;
                        sum -= a;
                    }
                }

                for (Int32 i = columns.Count - 1; i >= 0; i--)
                {
                    if (!columns[i].UseFixedWidth)
                    {
                        columns[i].Width = columns[i].PreferredWidth = columns[i].Width + available - sum;
                        break;
                    }
                }
                EndUpdate();
            }
        }

        #endregion

        #region Internal methods

        internal void SetRefreshDataBindingFlag()
        {
            // Lets other types in the assembly force a PropertyInfo re-resolve at the next row
            // draw.
            refreshDataBindingInfos = true;
        }

        internal String GetCellText(Int32 colIndex, Object boundObject)
        {
            // Cell display text: master-detail columns show their display property; DateTime
            // values use the column format ("[smart]" for relative text, MinValue and MaxValue
            // show nothing, others in local time); images and null show nothing; anything else
            // uses ToString.
            Object val;
            if (columns[colIndex].MasterDetailModeEnabled)
            {
                val = GetCellValue(colIndex, boundObject, columns[colIndex].MasterDetailDisplayProperty);
            }
            else
            {
                val = GetCellValue(colIndex, boundObject);
            }

            if (val is DateTime)
            {
                if (columns[colIndex].DateTimeFormat == "[smart]")
                {
                    return dateTimeToString((DateTime)val);
                }
                else if ((DateTime)val == DateTime.MinValue || (DateTime)val == DateTime.MaxValue)
                {
                    return string.Empty;
                }
                else
                {
                    DateTime date = (DateTime)val;
                    return date.ToLocalTime().ToString(columns[colIndex].DateTimeFormat);
                }
            }
            else if (val is System.Drawing.Image)
            {
                return String.Empty;
            }
            else if (val == null)
            {
                return String.Empty;
            }
            else
            {
                return val.ToString();
            }
        }

        internal Object GetCellValue(Int32 colIndex, Object boundObject)
        {
            // Cell value through the column's binding; null for a null item or an out-of-range
            // column.
            if (boundObject == null)
            {
                return null;
            }

            if (colIndex < 0 || colIndex >= this.columns.Count)
            {
                return null;
            }

            return this.GetCellValue(colIndex, boundObject, columns[colIndex].Binding);
        }

        internal Object GetCellValue(Int32 colIndex, Object boundObject, String property)
        {
            // Reads a property path from the item, using the column's cached PropertyInfo when the
            // path is the column binding. If that gives null, CellNeedText handlers may supply a
            // value, with -1 passed as the row index.
            if (boundObject == null)
            {
                return null;
            }
            if (colIndex < 0 || colIndex >= this.columns.Count)
            {
                return null;
            }

            DataGridColumn column = this.columns[colIndex];

            Object value = null;
            if (!String.IsNullOrEmpty(property))
            {
                if (column.DataBindingPropertyInfo != null && property == column.Binding)
                {
                    value = column.DataBindingPropertyInfo.GetValue(boundObject, null);
                }
                else
                {
                    value = this.getPropertyValue(boundObject, property);
                }
            }

            if (value != null)
            {
                return value;
            }

            if (cellNeedText != null)
            {
                DataGridCellNeedValueEventArgs e = new DataGridCellNeedValueEventArgs(-1, column, boundObject);
                cellNeedText(this, e);
                return e.Value;
            }

            return null;
        }

        private void setCellValue(Int32 colIndex, Object boundObject, Object value)
        {
            // Writes through the cached PropertyInfo or the property path; any exception goes to
            // SetPropertyError handlers and is otherwise swallowed. Columns without a binding are
            // not written.
            if (boundObject == null)
            {
                return;
            }

            if (colIndex < 0 || colIndex >= this.columns.Count)
            {
                return;
            }

            DataGridColumn column = this.columns[colIndex];

            if (!String.IsNullOrEmpty(column.Binding))
            {
                try
                {
                    if (column.DataBindingPropertyInfo != null)
                    {
                        column.DataBindingPropertyInfo.SetValue(boundObject, value, null);
                    }
                    else
                    {
                        this.setPropertyObject(boundObject, column.Binding, value);
                    }
                }
                catch (Exception ex)
                {
                    if (setPropertyError != null)
                    {
                        setPropertyError(this, new DataGridSetPropertyErrorHandlerEventArgs(ex));
                    }
                }
            }
        }

        internal Bitmap GetCellImage(Int32 colIndex, Object boundObject)
        {
            // Cell image. Without a binding: the single mapped image (key true) or one from
            // CellNeedImage. With a binding: the value itself as a Bitmap when the column has no
            // image map, otherwise the image mapped to that value, or null.
            if (boundObject == null)
            {
                return null;
            }
            if (colIndex < 0 || colIndex >= this.columns.Count)
            {
                return null;
            }

            DataGridColumn column = this.columns[colIndex];

            if (column.Binding == null)
            {
                if (column.BindingImages.Count == 1)
                {
                    return column.BindingImages[true];
                }
                else
                {
                    if (cellNeedImage != null)
                    {
                        DataGridCellNeedValueEventArgs e = new DataGridCellNeedValueEventArgs(-1, column, boundObject);
                        cellNeedImage(this, e);
                        return (Bitmap)e.Value;
                    }
                    return null;
                }
            }

            Object value;
            if (column.DataBindingPropertyInfo != null)
            {
                value = column.DataBindingPropertyInfo.GetValue(boundObject, null);
            }
            else
            {
                value = this.getPropertyValue(boundObject, column.Binding);
            }

            if (column.BindingImages.Count == 0)
            {
                return (Bitmap)value;
            }
            else
            {
                if (column.BindingImages.ContainsKey(value))
                {
                    return column.BindingImages[value];
                }

                return null;
            }
        }

        private void copyColumnWidthsToPreferedWidths()
        {
            // Copies current widths into preferred widths.
            foreach (DataGridColumn column in columns)
            {
                column.PreferredWidth = column.Width;
            }
        }

        private void refreshDataBindingProperties()
        {
            // Looks up PropertyInfo by name for each bound column and for the font and color
            // properties. Type.GetProperty finds only direct public properties, so dotted paths
            // stay null and are walked at read time instead.
            foreach (DataGridColumn column in columns)
            {
                if (!String.IsNullOrEmpty(column.Binding))
                {
                    column.DataBindingPropertyInfo = dataSourceItemType.GetProperty(column.Binding);
                }
            }

            if (useBindingFontSelection && !String.IsNullOrEmpty(this.bindingFontSelectionProperty))
            {
                this.bindingFontSelectionPropertyInfo = this.dataSourceItemType.GetProperty(this.bindingFontSelectionProperty);
            }
            else
            {
                this.bindingFontSelectionPropertyInfo = null;
            }

            if (this.useBindingFontColorSelection && !String.IsNullOrEmpty(this.bindingFontColorSelectionProperty))
            {
                this.bindingFontColorSelectionPropertyInfo = this.dataSourceItemType.GetProperty(this.bindingFontColorSelectionProperty);
            }
            else
            {
                this.bindingFontColorSelectionPropertyInfo = null;
            }

            refreshDataBindingInfos = false;
        }

        #endregion

        #region Private Events

        private void vScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            // Dragging the scrollbar aligns rows (offset 0), commits any edit and gives focus back
            // to the grid.
            verticalLineOffset = 0;
            if (currentOperation == DataGridOperation.CellEditing)
            {
                saveCurrentlyEditedValue();
            }
            this.Focus();
            this.InvalidateWithCheck();
        }

        private void vScrollBar_MouseMove(object sender, MouseEventArgs e)
        {
            // Keeps resizing, dragging and hover working while the pointer is over the scrollbar.
            performMouseMove(e);
        }

        private void textBoxEditCell_TextChanged(object sender, EventArgs e)
        {
        }

        private void editControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter commits the edit, Escape discards it.
            if (e.KeyCode == Keys.Return)
            {
                if (currentOperation == DataGridOperation.CellEditing && columnIndexBeingSelected >= 0)
                {
                    saveCurrentlyEditedValue();
                    return;
                }
            }
            else if (e.KeyCode == Keys.Escape)
            {
                if (currentOperation == DataGridOperation.CellEditing && columnIndexBeingSelected >= 0)
                {
                    cancelCurrentEditation();
                }
            }
        }

        private void dateTimePicker_ValueChanged(object sender, EventArgs e)
        {
            // Writes the picker's value straight into the focused item.
            Object row = dataSource[focusedIndex];
            setCellValue(columnIndexBeingSelected, row, ((DateTimePicker)editControl).Value);
        }

        private void editControl_DoubleClick(object sender, EventArgs e)
        {
            // Double clicks on the edit control are handled like double clicks on the grid.
            this.OnDoubleClick(e);
        }

        #endregion

        #region Private methods

        private void saveCurrentlyEditedValue()
        {
            // Commits the open edit: reads the value according to the control kind and writes it
            // to the focused item, then hides the control, returns to CellSelected and focuses the
            // grid. A null value is not written.
            if (currentOperation == DataGridOperation.CellEditing)
            {
                Object row = dataSource[focusedIndex];
                if (editControl.Visible)
                {
                    Object newValue = null;
                    if (columns[columnIndexBeingSelected].MasterDetailModeEnabled)
                    {
                        // One-to-one: the new value is the key property of the item chosen in the
                        // drop-down.
                        if (columns[columnIndexBeingSelected].MasterDetailModeStyle == MasterDetailModeStyle.OneToOne)
                        {
                            newValue = ((ComboBoxEx)editControl).DataGrid.getPropertyValue(((ComboBoxEx)editControl).DataGrid.FocusedItem, columns[columnIndexBeingSelected].MasterDetailKey);
                        }
                        else
                        {
                            // Many-to-many: the chosen item is toggled in the cell's IList
                            // directly, added when absent and removed when present, so [A, B] with
                            // B chosen becomes [A]; nothing is written back since newValue stays
                            // null.
                            if (((ComboBoxEx)editControl).DataGrid.FocusedItem != null)
                            {
                                IList currentValue = (IList)GetCellValue(columnIndexBeingSelected, dataSource[focusedIndex]);
                                Boolean exists = false;
                                foreach (Object item in currentValue)
                                {
                                    if (item.Equals(((ComboBoxEx)editControl).DataGrid.FocusedItem))
                                    {
                                        exists = true;
                                        break;
                                    }
                                }
                                if (!exists)
                                {
                                    currentValue.Add(((ComboBoxEx)editControl).DataGrid.FocusedItem);
                                }
                                else
                                {
                                    currentValue.Remove(((ComboBoxEx)editControl).DataGrid.FocusedItem);
                                }
                            }
                        }
                    }
                    else if (editControl is System.Windows.Forms.TextBox)
                    {
                        newValue = ((System.Windows.Forms.TextBox)editControl).Text;
                    }
                    else if (editControl is DateTimePicker)
                    {
                        DateTimePicker dateTimePicker = (DateTimePicker)editControl;

                        // A present value is stored as local time; an empty one is stored as it
                        // is.
                        if (dateTimePicker.Value != null)
                        {
                            newValue = DateTime.SpecifyKind(dateTimePicker.Value.Value, DateTimeKind.Local);
                        }
                        else
                        {
                            newValue = dateTimePicker.Value;
                        }
                    }
                    else if (editControl is System.Windows.Forms.NumericUpDown)
                    {
                        // The numeric value is truncated to Int32.
                        newValue = (Int32)((NumericUpDownEx)editControl).Value;
                    }

                    if (newValue != null)
                    {
                        setCellValue(columnIndexBeingSelected, row, newValue);
                    }

                    editControl.Visible = false;
                    currentOperation = DataGridOperation.CellSelected;
                }
                this.Focus();
            }
        }

        private void cancelCurrentEditation()
        {
            // Discards the edit: hides the control without writing.
            editControl.Visible = false;
            currentOperation = DataGridOperation.CellSelected;
            this.Focus();
        }

        private void drawColumnReorderBitmap(Graphics g)
        {
            // Draws the dragged header at 80% opacity, moved horizontally with the pointer, plus a
            // marker where it would land.
            Rectangle oldBounds = getColumnHeaderBounds(columns[columnIndexBeingClicked], true);

            // Identity color matrix except that alpha is scaled by 0.8.
            float[][] fmatrix =
                    {
                        new float[] {1,0,0,0,0},
                        new float[] {0,1,0,0,0},
                        new float[] {0,0,1,0,0},
                        new float[] {0,0,0,0.8f,0},
                        new float[] {0,0,0,0,1}
                    };

            ColorMatrix cm = new ColorMatrix(fmatrix);
            ImageAttributes imageAttributes = new ImageAttributes();
            imageAttributes.SetColorMatrix(cm);

            if (ContentWidth < Width)
            {
                g.FillRectangle(brushBackColor, new Rectangle(ContentWidth, 0, Width - ContentWidth, ShownColumnHeaderHeight));
            }

            g.DrawImage(bitmapColumnBeingReorderedBuffer, new Rectangle(oldBounds.X + lastMousePosition.X - lastClickLocation.X, oldBounds.Top, oldBounds.Width, oldBounds.Height), 0, 0, bitmapColumnBeingReorderedBuffer.Width, bitmapColumnBeingReorderedBuffer.Height, GraphicsUnit.Pixel, imageAttributes);

            // The slot is turned back into a column whose left edge marks the drop, one further
            // right when moving right; past the last column the marker sits at the content end.
            Int32 newDisplayIndex = getColumnIndexForColumnReordering(lastMousePosition);
            if (newDisplayIndex > columnIndexBeingClicked)
            {
                newDisplayIndex++;
            }

            if (lastMousePosition.Y >= 0 && lastMousePosition.Y <= ShownColumnHeaderHeight)
            {
                if (newDisplayIndex >= columns.Count)
                {
                    g.DrawLine(penHintLine, ContentWidth - 2, 0, ContentWidth - 2, ShownColumnHeaderHeight);
                }
                else
                {
                    Rectangle newBounds = getColumnHeaderBounds(columns[newDisplayIndex], true);
                    g.DrawLine(penHintLine, newBounds.Left, 0, newBounds.Left, ShownColumnHeaderHeight);
                }
            }
        }

        private void handleMouseClick(MouseEventArgs e)
        {
            // Applies a click to focus, selection, current cell and editing, then raises
            // CellClicked and shows the row menu on a right click. A click below the last row with
            // little movement raises NoDataLocationClicked and may show the empty-area menu.
            Int32 currentColumn;
            Int32 currentRow;

            if (multiLine)
            {
                getMultilineRowAndColumnIndex(e.Location, out currentRow, out currentColumn);
            }
            else
            {
                currentColumn = getColumnIndex(e.Location, true);
                currentRow = getRowByY(e.Y);
            }

            Int32 focusedIndexBefore = focusedIndex;

            // Nothing to do without columns or, in single-line mode, without a column under the
            // point.
            if (columns.Count == 0 || (!multiLine && currentColumn == -1))
            {
                return;
            }

            DataGridColumn column = currentColumn == -1 ? null : columns[currentColumn];
            Object boundObject = null;
            Object value = null;

            if (currentRow == -1)
            {
                if (Math.Abs(lastClickLocation.X - e.X) <= SystemInformation.DragSize.Width)
                {
                    if (Math.Abs(lastClickLocation.Y - e.Y) <= SystemInformation.DragSize.Height)
                    {
                        if (noDataLocationClicked != null)
                        {
                            noDataLocationClicked(this, new DataGridNoDataLocationClickedEventArgs(e.Location, e.Button));
                        }

                        if (e.Button == MouseButtons.Right && noDataContextMenuStrip != null)
                        {
                            Cursor = Cursors.Default;
                            noDataContextMenuStrip.Show(Cursor.Position);
                        }
                    }
                }
                return;
            }

            Boolean editControlVisible = false;

            // Any open edit is committed before the click changes anything.
            if (currentOperation == DataGridOperation.CellEditing)
            {
                saveCurrentlyEditedValue();
            }

            if (currentRow >= 0)
            {
                boundObject = dataSource[currentRow];

                if (column != null && !String.IsNullOrEmpty(column.Binding))
                {
                    value = GetCellValue(column.DisplayIndex, boundObject);
                }
            }

            // Click on the focused row of an editable grid: when a cell is already current and the
            // clicked column is not read-only (or the value is a Boolean), editing starts if the
            // column edits on double click, or on click and this is the current column; otherwise
            // the clicked cell becomes current.
            if (focusedIndex == currentRow)
            {
                if (e.Button == MouseButtons.Left)
                {
                    if (dataSource != null && editable)
                    {
                        if (currentColumn >= 0 && currentOperation == DataGridOperation.CellSelected && column.EditMode != EditModeType.ReadOnly || value is Boolean)
                        {
                            if (column.EditStyle == EditStyleType.DoubleClick || column.EditStyle == EditStyleType.OnClick && currentColumn == columnIndexBeingSelected)
                            {
                                editControlVisible = true;
                            }
                            else
                            {
                                currentOperation = DataGridOperation.CellSelected;
                                columnIndexBeingSelected = currentColumn;
                            }
                        }
                        else
                        {
                            currentOperation = DataGridOperation.CellSelected;
                            columnIndexBeingSelected = currentColumn;
                        }
                    }

                    // Ctrl toggles the focused row; a plain click makes it the only selection;
                    // Shift leaves the selection unchanged.
                    if (ModifierKeys == Keys.Control && multiSelect)
                    {
                        Invalidate(getRowBounds(focusedIndex));
                        if (selectedIndices.Contains(focusedIndex))
                        {
                            selectedIndices.Remove(focusedIndex);
                        }
                        else
                        {
                            selectedIndices.Add(focusedIndex);
                        }
                    }
                    else if (ModifierKeys != Keys.Shift || !multiSelect)
                    {
                        clearSelectedIndicesAndTagDirtyRows();
                        selectedIndices.Add(focusedIndex);
                    }
                }
            }
            else
            {
                // Click on another row: Ctrl toggles it and moves the anchor, Shift selects the
                // range from the anchor, a plain click selects it alone; focus moves there.
                if (e.Button == MouseButtons.Left)
                {
                    Invalidate(getRowBounds(focusedIndex));
                    Invalidate(getRowBounds(currentRow));

                    if (ModifierKeys == Keys.Control && multiSelect)
                    {
                        if (!selectedIndices.Contains(currentRow))
                        {
                            selectedIndices.Add(currentRow);
                        }
                        else
                        {
                            selectedIndices.Remove(currentRow);
                        }
                        selectionMark = currentRow;
                    }
                    else if (ModifierKeys == Keys.Shift && multiSelect)
                    {
                        setSelectionRange(currentRow);
                    }
                    else
                    {
                        clearSelectedIndicesAndTagDirtyRows();
                        selectedIndices.Add(currentRow);
                        selectionMark = currentRow;
                    }
                    focusedIndex = currentRow;

                    if (editable && dataSource != null && column != null)
                    {
                        // A Boolean cell toggles at once; other cells become current.
                        if (value is Boolean)
                        {
                            editControlVisible = true;
                        }
                        else
                        {
                            currentOperation = DataGridOperation.CellSelected;
                            columnIndexBeingSelected = currentColumn;
                        }
                    }
                }
                else if (focusedIndex != currentRow)
                {
                    // Other buttons on another row only move focus.
                    focusedIndex = currentRow;
                    Invalidate();
                }
            }

            if (editControlVisible)
            {
                enterEditMode(column, boundObject, value, e.Location, '\0');
            }

            if (focusedIndex != focusedIndexBefore || hoverSelection)
            {
                if (focusedIndexChanged != null)
                {
                    focusedIndexChanged(this, EventArgs.Empty);
                }
            }

            if (cellClicked != null && column != null)
            {
                // The click position is passed relative to the cell.
                Rectangle cellBounds = getCellBounds(column, currentRow, false);
                cellClicked(this, new DataGridCellClickedEventArgs(column, currentRow, cellBounds, e.Button, boundObject, new Point(e.Location.X - cellBounds.X, e.Location.Y - cellBounds.Y)));
            }

            if (e.Button == MouseButtons.Right && ContextMenuStrip != null && currentRow >= 0)
            {
                Cursor = Cursors.Default;
                ContextMenuStrip.Show(Cursor.Position);
            }
        }

        private void enterEditMode(DataGridColumn column, Object boundObject, Object currentValue, Point clickLocation, Char character)
        {
            // Opens editing for a cell of the focused row. Scrolls it into view if it extends
            // below the control, then picks by column and value: master-detail combo, Boolean
            // toggle with no control, DateTime picker, Int32 numeric box, text box, or read-only
            // label. The control is then shown and focused and CellEditing set; a master-detail
            // combo also drops down unless a handler cancelled.
            Rectangle bounds = getCellBounds(column, focusedIndex, true);
            if (bounds.Bottom > this.Height)
            {
                EnsureVisible();
                bounds = getCellBounds(column, focusedIndex, true);
            }

            Boolean cancelDropDown = false;

            if (column.MasterDetailModeEnabled && column.EditMode == EditModeType.Editable)
            {
                createEditControl(EditControlType.MasterDetail, new Point(bounds.X + 1, bounds.Y + 1), new Size(bounds.Width - 2, bounds.Height - 2), column);
                columnIndexBeingSelected = column.DisplayIndex;
                ComboBoxEx miniComboBox = (ComboBoxEx)editControl;
                miniComboBox.DataGrid.BeginUpdate();
                // The inner grid gets the column's master-detail columns;
                // NeedMasterDetailDataSource handlers then supply its data and may cancel the
                // drop-down.
                miniComboBox.DataGrid.Columns.Clear();

                foreach (DataGridColumn column2 in column.masterDetailColumnList)
                {
                    miniComboBox.DataGrid.Columns.Add(column2);
                }
                miniComboBox.DataGrid.EndUpdate();
                if (needMasterDetailDataSource != null)
                {
                    DataGridNeedMasterDetailDataSourceEventArgs e = new DataGridNeedMasterDetailDataSourceEventArgs(column, miniComboBox.DataGrid);
                    needMasterDetailDataSource(this, e);
                    if (e.CancelDropDown)
                    {
                        cancelDropDown = true;
                    }
                }

                // Focus in the drop-down goes to the row whose key equals the current value.
                miniComboBox.DataGrid.FocusedIndex = miniComboBox.DataGrid.findValueInDataSource(column.MasterDetailKey, currentValue);
            }
            else if (currentValue is Boolean)
            {
                if (column.EditMode == EditModeType.Editable)
                {
                    // Booleans toggle directly; no control is shown.
                    setCellValue(column.DisplayIndex, boundObject, !(Boolean)currentValue);
                }
            }
            else if (currentValue is DateTime && column.EditMode == EditModeType.Editable)
            {
                createEditControl(EditControlType.DateTime, new Point(bounds.X + 1, bounds.Y + 1), new Size(bounds.Width - 1, bounds.Height - 2), column);
                columnIndexBeingSelected = column.DisplayIndex;
                DateTimePicker dateTimePicker = (DateTimePicker)editControl;
                DateTime currentDateTimeValue = (DateTime)currentValue;
                // MinValue and MaxValue appear as an empty picker; other values in local time.
                if (currentDateTimeValue != DateTime.MinValue && currentDateTimeValue != DateTime.MaxValue)
                {
                    dateTimePicker.Value = ((DateTime)GetCellValue(column.DisplayIndex, boundObject)).ToLocalTime();
                }
                else
                {
                    dateTimePicker.Value = null;
                }
            }
            else if (currentValue is Int32 && column.EditMode == EditModeType.Editable)
            {
                createEditControl(
                    EditControlType.Number,
                    new Point(bounds.X + cellSpacing.Left, bounds.Y + 1),
                    new Size(bounds.Width - cellSpacing.Left, bounds.Height - 3),
                    column);
                columnIndexBeingSelected = column.DisplayIndex;
                NumericUpDownEx numericUpDown = (NumericUpDownEx)editControl;
                Int32 currentIntValue = (Int32)currentValue;
                // Int32.MinValue and Int32.MaxValue appear as 0.
                if (currentIntValue != Int32.MinValue && currentIntValue != Int32.MaxValue)
                {
                    numericUpDown.Value = (Int32)GetCellValue(column.DisplayIndex, boundObject);
                }
                else
                {
                    numericUpDown.Value = 0;
                }
            }
            else
            {
                // DateTime and Int32 cells of read-only columns also land here and are shown in
                // the read-only label.
                if (column.EditMode == EditModeType.Editable)
                {
                    createEditControl(EditControlType.Text, new Point(bounds.X + cellSpacing.Left, bounds.Y + 1), new Size(bounds.Width - cellSpacing.Left - 1, bounds.Height - 2), column);
                    columnIndexBeingSelected = column.DisplayIndex;
                    System.Windows.Forms.TextBox textBox = (System.Windows.Forms.TextBox)editControl;
                    textBox.Text = GetCellText(column.DisplayIndex, boundObject);
                    // A typed character replaces the text with the caret after it; a click puts
                    // the caret at the clicked character.
                    if (character != '\0')
                    {
                        textBox.Text = new String(character, 1);
                        textBox.SelectionStart = 1;
                    }
                    else
                    {
                        textBox.SelectionStart = getSelectedTextBoxChar(clickLocation.X, clickLocation.Y);
                    }
                }
                else
                {
                    createEditControl(EditControlType.ReadOnlyText, new Point(bounds.X + 1, bounds.Y + 1), new Size(bounds.Width - 2, bounds.Height - 3), column);
                    columnIndexBeingSelected = column.DisplayIndex;
                    SelectableLabel selectableLabel = (SelectableLabel)editControl;
                    selectableLabel.Text = GetCellText(column.DisplayIndex, boundObject);
                    selectableLabel.SelectAll();
                }
            }

            // Boolean cells and cancelled drop-downs do not enter CellEditing.
            if (editControl != null && !(currentValue is Boolean) && !cancelDropDown)
            {
                editControl.Visible = true;
                editControl.Focus();
                currentOperation = DataGridOperation.CellEditing;
            }

            if (column.MasterDetailModeEnabled && column.EditMode == EditModeType.Editable && !cancelDropDown)
            {
                ((ComboBoxEx)editControl).ForceDropDown();
            }

            this.Invalidate();
        }

        private Int32 getSelectedTextBoxChar(Int32 x, Int32 y)
        {
            // Caret index for a click in control coordinates: the character under the point, the
            // end when right of the last character, or 0 left of the box.
            Int32 index = 0;

            System.Windows.Forms.TextBox tb = (System.Windows.Forms.TextBox)editControl;

            index = ((System.Windows.Forms.TextBox)editControl).GetCharIndexFromPosition(new Point(x - tb.Location.X, y - tb.Location.Y));

            Point p = tb.GetPositionFromCharIndex(Math.Max(0, tb.Text.Length - 1));

            if (x > tb.Location.X + p.X)
            {
                index = tb.Text.Length;
            }
            else if (x < tb.Location.X)
            {
                index = 0;
            }

            return index;
        }

        internal Int32 findValueInDataSource(String propertyName, Object value)
        {
            // First row whose property value Equals value, else -1. Every row must give a non-null
            // value, since Equals is called on it.
            for (Int32 i = 0; i < RowCount; i++)
            {
                if (this.getPropertyValue(dataSource[i], propertyName).Equals(value))
                {
                    return i;
                }
            }
            return -1;
        }

        private void proceedAutoHeight()
        {
            // With header 20, row height 17, 3 rows and a limit of 5: 20 + 3 * 17 + 2 = 73.
            this.Height = ShownColumnHeaderHeight + Math.Min(MaxAutoHeightRows, RowCount) * DisplaySettingsManager.Instance.Scale(RowHeight) + 2;
        }

        private void repositionEditControl()
        {
            // Moves the edit control over the current cell after widths or scrolling change.
            editControl.SuspendLayout();
            Rectangle bounds = this.getCellBounds(this.columns[this.columnIndexBeingSelected], this.focusedIndex, true);
            editControl.Location = new Point(bounds.X + CellSpacing.Left, bounds.Y + 1);
            editControl.Size = new Size(bounds.Width - CellSpacing.Left, bounds.Height - 2);
            editControl.ResumeLayout();
            editControl.Refresh();
        }

        private void hScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            // Horizontal scrolling moves the edit control with its cell and commits it.
            if (currentOperation == DataGridOperation.CellEditing)
            {
                this.repositionEditControl();
                this.saveCurrentlyEditedValue();
            }
            this.Focus();
            this.InvalidateWithCheck();
        }

        private void editControl_Click(object sender, EventArgs e)
        {
            // A click on the edit control within the system double-click time of the grid's last
            // mouse release is handled as a double click.
            if (DateTime.Now - this.lastClickTime < new TimeSpan(0, 0, 0, 0, SystemInformation.DoubleClickTime))
            {
                this.OnDoubleClick(e);
            }
        }

        #endregion

        protected override void Dispose(Boolean disposing)
        {
            // Disposes the designer components, among them the multiline sort menu; the Disposed
            // event then unbinds the data source.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.hScrollBar = new System.Windows.Forms.HScrollBar();
            this.contextMenuStripMultilineSortColumns = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.vScrollBar = new MailClient.UI.Controls.UnselectableScrollbar();
            this.SuspendLayout();
            // 
            // hScrollBar
            // 
            this.hScrollBar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.hScrollBar.LargeChange = 1;
            this.hScrollBar.Location = new System.Drawing.Point(0, 309);
            this.hScrollBar.Maximum = 0;
            this.hScrollBar.Name = "hScrollBar";
            this.hScrollBar.Size = new System.Drawing.Size(583, 17);
            this.hScrollBar.TabIndex = 1;
            this.hScrollBar.Visible = false;
            this.hScrollBar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.hScrollBar_Scroll);
            // 
            // contextMenuStripMultilineSortColumns
            // 
            this.contextMenuStripMultilineSortColumns.Name = "contextMenuStripMultilineSortColumns";
            this.contextMenuStripMultilineSortColumns.Size = new System.Drawing.Size(61, 4);
            // 
            // vScrollBar
            // 
            this.vScrollBar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.vScrollBar.LargeChange = 1;
            this.vScrollBar.Location = new System.Drawing.Point(583, 0);
            this.vScrollBar.Maximum = 0;
            this.vScrollBar.Name = "vScrollBar";
            this.vScrollBar.Size = new System.Drawing.Size(17, 326);
            this.vScrollBar.TabIndex = 0;
            this.vScrollBar.Visible = false;
            this.vScrollBar.MouseMove += new System.Windows.Forms.MouseEventHandler(this.vScrollBar_MouseMove);
            this.vScrollBar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.vScrollBar_Scroll);
            // 
            // ControlDataGrid
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.vScrollBar);
            this.Controls.Add(this.hScrollBar);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "ControlDataGrid";
            this.Size = new System.Drawing.Size(600, 326);
            this.ResumeLayout(false);

        }
    }
}
