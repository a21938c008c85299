using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Reflection;
using System.ComponentModel;

namespace MailClient.UI.Controls.ControlDataGrid
{
	/// <summary>
	/// Represents a column of the <see cref="ControlDataGrid"/> control.
	/// </summary>
	/// <example>
	/// <para>
	/// The following code adds four columns to a <see cref="ControlDataGrid"/> object.
	/// <code>
	/// ControlDataGrid grid = new ControlDataGrid();
	/// 
	/// grid.Columns.Add(new DataGridColumn("First Column", "F Column", 50));
	/// grid.Columns.Add(new DataGridColumn("Second Column", "S Column", 80));
	/// grid.Columns.Add(new DataGridColumn("Third Column", "T Column", 180));
	/// grid.Columns.Add(new DataGridColumn("Forth Column", "4 Column", 180));
	/// </code>
	/// </para>
	/// <para>
	/// The following code sets the <see cref="Binding"/> property for the second column to "Address".
	/// <code>
	/// grid.Columns[1].Binding = "Address";
	/// </code>
	/// </para>
	/// </example>
	public class DataGridColumn
    {
        /// <summary>
        /// Specifies the display mode for the column.
        /// </summary>
        public enum DisplayModeType
        {
            /// <summary>
            /// Specifies that only the column text will be displayed in the column.
            /// </summary>
            TextOnly,
            
            /// <summary>
            /// Specifies that only the column image will be displayed in the column.
            /// </summary>
            ImageOnly,
            
            /// <summary>
            /// Specifies that both the column image and text will be displayed in the column.
            /// </summary>
            ImageAndText
        }
        
        /// <summary>
        /// Set by the owning grid; stays null until the column is added to a grid, so every use
        /// below checks it first.
        /// </summary>
        private ControlDataGrid ownerDataGrid;						/// <summary>Reference to the owner <see cref="ControlDataGrid"/></summary>

        private string name;										/// <summary>The name of the <see cref="DataGridColumn"/></summary>
        private int width;											/// <summary>Defines the width of the <see cref="DataGridColumn"/></summary>
        /// <summary>
        /// When true, width and preferred width follow fixedWidth; setting UseFixedWidth or
        /// FixedWidth overwrites both.
        /// </summary>
        private bool useFixedWidth = false;
        private int fixedWidth = 20;
        private int preferredWidth;									/// <summary>Defines the preferred column width of this column. It is used in automatic resize functions of the DataGrid</summary>
        private string text;										/// <summary>The text displayed as column header.</summary>
        private Color foreColor;									/// <summary>Specifies the column text color.</summary>
        private DisplayModeType displayMode;						/// <summary>Dfines how the column content will be drawn.</summary>
        private EditModeType editMode;
        private EditStyleType editStyle;                            /// <summary>Specifies whether the sort arrow will be drawn or not next to the column text.</summary>
        private bool showSortArrow;                                 /// <summary>Specifies the <see cref="System.Drawing.Image"/> of the <see cref="DataGridColumn"/>.</summary>
        private Bitmap image;

        private bool masterDetailModeEnabled = false;
        private MasterDetailModeStyle masterDetailModeStyle;
        private string masterDetailKey;
        private string masterDetailDisplayProperty;
        private int masterDetailMinimumComboWidth = 200;
        private int masterDetailMaximumComboHeight = 150;
        private bool masterDetailComboOwnerDraw = false;
        private bool masterDetailUseLetterLookup = true;
        /// <summary>
        /// Copied list of the detail columns shown in the drop-down grid; set only by the
        /// SetMasterDetailMode and SetMToNMasterDetailMode methods.
        /// </summary>
        internal List<DataGridColumn> masterDetailColumnList;
        
        /// <summary>
        /// Keys are bound property values (true and false for boolean bindings); the copy
        /// constructor and the dictionary overload of SetBindingImage copy this dictionary rather
        /// than share it.
        /// </summary>
        private Dictionary<object, Bitmap> bindingImages;	        /// <summary>Dictionary that stores the column images that will be used when binding a boolean object.</summary>
        private bool useBindingImages;
        private string binding;										/// <summary>Specifies the bonded property of the bonded object whose text will be shown in the column (e.g. Phone).</summary>

        private Object tag;											/// <summary>Specifies an optional data associated with this column.</summary>

        private HorizontalAlignment horizontalAlign;							/// <summary>Defines the horizontal alignment for the column header. Can be <see cref="HorizontalAlignment.Left, HorizontalAlignment.Center or HorizontalAlignment.Right"/>.</summary>
        private HorizontalAlignment contentHorizontalAlign;					    /// <summary>Defines the horizontal alignment for the column content. Can be <see cref="HorizontalAlignment.Left, HorizontalAlignment.Center or HorizontalAlignment.Right"/>.</summary>
        private VerticalAlignment contentVerticalAlign;							/// <summary>Defines the vertical alignment for the column content. Can be <see cref="VerticalAlignment.Top, VerticalAlignment.Center or VerticalAlignment.Bottom"/>.</summary>

        private int index;											/// <summary>The index of the current <see cref="DataGridColumn"/> in the columns collection. If value is -1 the column is not added to any columns collection.</summary>
        private int displayIndex;								    /// <summary>The position of the <see cref="DataGridColumn"/> in the DataGrid. Columns are sorted using this index.</summary>
        
        //used when binding a data source
        private PropertyInfo dataBindingPropertyInfo;               /// <summary>The <see cref="PropertyInfo"/> for the data binding.</summary> 
        
        private bool drawBackgroundWhenHighlighted;					/// <summary>Specifies whether the background will be drawn when the cell is highlighted.</summary>

        private DataGridMultiLineContentPosition multiLineContentPosition;
        /// <summary>
        /// Default format for DateTime values; changing it through the property repaints the owner
        /// grid.
        /// </summary>
        private string dateTimeFormat = "[smart]";
        private bool useCustomBinding = false;

        internal ControlDataGrid OwnerDataGrid
        {
            get
            {
                return ownerDataGrid;
            }
            set
            {
                ownerDataGrid = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of this column.
        /// </summary>
        /// <value>The name of the <see cref="DataGridColumn"/>.</value>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        /// <summary>
        /// Gets or sets the column width.
        /// </summary>
        /// <value>The width of the column.</value>
        public int Width
        {
            get
            {
                return width;
            }
            set
            {
                width = value;
            }
        }
        public bool UseFixedWidth
        {
            get
            {
                return useFixedWidth;
            }
            set
            {
                useFixedWidth = value;
                // Both setters reset width and preferred width to fixedWidth, even when fixed
                // width is being turned off, so any custom width set earlier is lost.
                this.preferredWidth = this.width = this.fixedWidth;
            }
        }
        public int FixedWidth
        {
            get
            {
                return fixedWidth;
            }
            set
            {
                fixedWidth = value;
                // Changing the fixed width also resizes the column immediately, whether or not
                // UseFixedWidth is on.
                this.preferredWidth = this.width = this.fixedWidth;
            }
        }
        public int PreferredWidth {
            get {
                return preferredWidth;
            }
            set {
                preferredWidth = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the column header text.
        /// </summary>
        /// <value>The column text. Displayed as column header when the Text display mode is used.</value>
        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
            }
        }

        /// <summary>
        /// Gets or sets the text <see cref="Color"/> for this column.
        /// </summary>
        /// <value>A <see cref="Color"/> that is the column text color.</value>
        /// <remarks>
        /// If each row requires different color for the column text see OnDrawColumnItemText event of the <see cref="ControlDataGrid"/> class.
        /// </remarks>
        public Color ForeColor
        {
            get
            {
                return foreColor;
            }
            set
            {
                foreColor = value;
            }
        }

        /// <summary>
        /// Gets or sets the display mode for the cell content.
        /// </summary>
        /// <value>One of the <see cref="DataGridColumn.DisplayModeType"/> enumeration values.</value>
        public DisplayModeType DisplayMode
        {
            get
            {
                return displayMode;
            }
            set
            {
                displayMode = value;
            }
        }

        /// <summary>
        /// Gets or sets the edit mode for the column.
        /// </summary>
        /// <value>One of the <see cref="EditModeType"/> enumeration values.</value>
        public EditModeType EditMode
        {
            get
            {
                return editMode;
            }
            set
            {
                editMode = value;
            }
        }

        public EditStyleType EditStyle
        {
            get
            {
                return editStyle;
            }
            set
            {
                editStyle = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the sort arrow will be drawn when this column is sorted.
        /// </summary>
        /// <value>A bool value indicating whether the sort arrow will be drawn or not.</value>
        public bool ShowSortArrow
        {
            get
            {
                return showSortArrow;
            }
            set
            {
                showSortArrow = value;
            }
        }

        /// <summary>
        /// Gets or sets the display image for the column.
        /// </summary>
        /// <value>An <see cref="Image"/>.</value>
        /// <remarks>
        /// Instead setting the <see cref="Image"/> of the column can be set a binding image.
        /// <see cref="DataGridColumn.SetBindingImage(Bitmap)"/>
        /// <see cref="DataGridColumn.SetBindingImage(string, Bitmap)"/>
        /// <see cref="DataGridColumn.SetBindingImage(string, Bitmap, Bitmap)"/>
        /// <see cref="DataGridColumn.SetBindingImage(string, Dictionary{object, Bitmap})"/>
        /// </remarks>
        public Bitmap Image
        {
            get
            {
                return image;
            }
			
			set
			{
				image = value;
			}
        }

        /// <summary>
        /// Gets or sets whether the <see cref="ControlDataGrid"/> column will be displayed as combo box control when active, instead of a edit box.
        /// </summary>
        public bool MasterDetailModeEnabled
        {
            get
            {
                return masterDetailModeEnabled;
            }
            set
            {
                masterDetailModeEnabled = value;
            }
        }

        /// <summary>
        /// Read-only; only the master detail setup methods change it, to OneToN or MToN.
        /// </summary>
        public MasterDetailModeStyle MasterDetailModeStyle
        {
            get
            {
                return masterDetailModeStyle;
            }
        }

        public string MasterDetailKey {
            get {
                return masterDetailKey;
            }
            set {
                masterDetailKey = value;
            }
        }

        public string MasterDetailDisplayProperty {
            get {
                return masterDetailDisplayProperty;
            }
            set {
                masterDetailDisplayProperty = value;
            }
        }

        public int MasterDetailMinimumComboWidth {
            get {
                return masterDetailMinimumComboWidth;
            }
            set {
                masterDetailMinimumComboWidth = value;
            }
        }
        
        /// <summary>
        /// Specifies maximum height of the combo box.
        /// </summary>
        public int MasterDetailMaximumComboHeight {
            get {
                return masterDetailMaximumComboHeight;
            }
            set {
                masterDetailMaximumComboHeight = value;
            }
        }
        
        public bool MasterDetailComboOwnerDraw {
            get {
                return masterDetailComboOwnerDraw;
            }
            set {
                masterDetailComboOwnerDraw = value;
            }
        }

        public bool MasterDetailUseLetterLookup {
            get {
                return masterDetailUseLetterLookup;
            }
            set {
                masterDetailUseLetterLookup = value;
            }
        }

        /// <summary>
        /// Gets <see cref="Dictionary{Object, Bitmap}"/>, that stores the bitmaps associated with specific binding property value.
        /// This collection is used when the DataGridColumn DisplayMode is set to ImageOnly or ImageAndText.
        /// </summary>
        internal Dictionary<object, Bitmap> BindingImages
        {
            get
            {
                return bindingImages;
            }
        }
        
        /// <summary>
        /// Enables or disables the support for binding images in this column.
        /// </summary>
        /// <remarks>
        /// This property should be set only after calling <see cref="SetBindingImage"/> method.
        /// <see cref="DataGridColumn.SetBindingImage(Bitmap)"/>
        /// <see cref="DataGridColumn.SetBindingImage(string, Bitmap)"/>
        /// <see cref="DataGridColumn.SetBindingImage(string, Bitmap, Bitmap)"/>
        /// <see cref="DataGridColumn.SetBindingImage(string, Dictionary{object, Bitmap})"/>
        /// </remarks>
        public bool UseBindingImages
        {
            get
            {
                return useBindingImages;
            }
            set
            {
                useBindingImages = value;
				// The owner grid refreshes its data binding after this change; a column not yet in
				// a grid only stores the value.
				if (ownerDataGrid != null)
				{
				    ownerDataGrid.SetRefreshDataBindingFlag();
				}
            }
        }

        /// <summary>
        /// Gets or sets the binding object property whose name will be displayed in the column (e.g. Phone).
        /// </summary>
        /// <remarks>This property should be set AFTER the <see cref="SetBindingImage"/> method is called.</remarks>
        public string Binding
        {
            get
            {
                return binding;
            }
            set
            {
                binding = value;
				if (ownerDataGrid != null)
				{
					ownerDataGrid.SetRefreshDataBindingFlag();
				}
            }
        }

        /// <summary>
        /// Gets or sets an object data associated with this column.
        /// </summary>
        public Object Tag
        {
            get
            {
                return tag;
            }
            set
            {
                tag = value;
            }
        }

        /// <summary>
        /// Gets or sets the horizontal alignment for the column header.
        /// </summary>
        /// <value>One of the <see cref="HorizontalAlignment"/> values.</value>
        public HorizontalAlignment HorizontalAlign
        {
            get
            {
                return horizontalAlign;
            }
            set
            {
                horizontalAlign = value;
            }
        }

        /// <summary>
        /// Gets or sets the horizontal alignment for the cell items.
        /// </summary>
        /// <value>One of the <see cref="HorizontalAlignment"/> values.</value>
        public HorizontalAlignment ContentHorizontalAlign
        {
            get
            {
                return contentHorizontalAlign;
            }
            set
            {
                contentHorizontalAlign = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the vertical alignment for the cell items.
        /// </summary>
        /// <value>One of the <see cref="VerticalAlignment"/> values.</value>
        public VerticalAlignment ContentVerticalAlign
        {
            get
            {
                return contentVerticalAlign;
            }
            set
            {
                contentVerticalAlign = value;
            }
        }

        /// <summary>
        /// Gets the index of this <see cref="DataGridColumn"/> in the <see cref="DataGridColumnCollection"/>.
        /// </summary>
        /// <value>
        /// The index of this <see cref="DataGridColumn"/> in the <see cref="DataGridColumnCollection"/>.
        /// </value> 
        internal int Index
        {
            get
            {
                return index;
            }
			set
			{
				index = value;
			}
        }
        
        /// <summary>
        /// Gets or sets the display position, which determine how the columns will be sorted in the <see cref="ControlDataGrid"/>
        /// </summary>
        internal int DisplayIndexInternal
        {
            get
            {
                return displayIndex;
            }
            set
            {
                displayIndex = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the display index of the <see cref="DataGridColumn"/> using which will be determined the position of the <see cref="DataGridColumn"/>.
        /// </summary>
        public int DisplayIndex
        {
            get
            {
                return displayIndex;
            }
            set
            {
                // Needs an owner grid; the value must lie between 0 and Columns.Count - 1.
                if (value < 0 || value > this.ownerDataGrid.Columns.Count - 1)
                {
                    throw new ArgumentOutOfRangeException("DisplayIndex", "ColumnHeaderBadDisplayIndex");
                }
                // Only columns whose display index lies between the old and new positions shift by
                // one to close the gap. Example: moving from 1 to 3 shifts columns at 2 and 3 down
                // to 1 and 2, then this column takes 3.
                int minIndex = Math.Min(this.displayIndex, value);
                int maxIndex = Math.Max(this.displayIndex, value);
                bool movingForward = (value > this.displayIndex);
                DataGridColumn movedColumn = null;
                for (int i = 0; i < this.ownerDataGrid.Columns.Count; i++)
                {
                    DataGridColumn currentColumn = this.ownerDataGrid.Columns[i];
                    // The column at the old display index is the one being moved; it gets the new
                    // index after the loop so it is not shifted with the others.
                    if (currentColumn.DisplayIndex == this.displayIndex)
                    {
                        movedColumn = currentColumn;
                    }
                    else if ((currentColumn.DisplayIndex >= minIndex) && (currentColumn.DisplayIndex <= maxIndex))
                    {
                        // DisplayIndexInternal is set so the shift does not run this setter again
                        // for each neighbour.
                        currentColumn.DisplayIndexInternal -= movingForward ? 1 : -1;
                    }
                }
                movedColumn.DisplayIndexInternal = value;
                // The collection is reordered by display index after the indexes have been
                // renumbered.
                this.ownerDataGrid.Columns.Sort();
            }
        }
        
        /// <summary>
        /// Gets or sets the <see cref="PropertyInfo"/> of the <see cref="DataGridColumn"/> for data binding.
        /// </summary>
        internal PropertyInfo DataBindingPropertyInfo
        {
            get
            {
                return dataBindingPropertyInfo;
            }
            set
            {
                dataBindingPropertyInfo = value;
            }
        }
        
        /// <summary>
        /// Gets or sets whether the background will be drawn when the current cell is highlighted.
        /// </summary>
        public bool DrawBackgroundWhenHighlighted
        {
            get
            {
                return drawBackgroundWhenHighlighted;
            }
            set
            {
                drawBackgroundWhenHighlighted = value;
            }
        }

        public DataGridMultiLineContentPosition MultiLineContentPosition {
            get {
                return multiLineContentPosition;
            }
            set {
                multiLineContentPosition = value;
            }
        }

        /// <summary>
        /// Gets or sets the default format for displaying DateTime objects.
        /// </summary>
        public string DateTimeFormat {
            get {
                return dateTimeFormat;
            }
            set {
                dateTimeFormat = value;
                if (ownerDataGrid != null)
                    ownerDataGrid.Invalidate();
            }
        }

        public bool UseCustomBinding {
            get {
                return useCustomBinding;
            }
            set {
                useCustomBinding = value;
            }
        }

        /// <summary>
        /// All public constructors pass through here; index -1 marks a column that belongs to no
        /// collection yet.
        /// </summary>
        private DataGridColumn(string name, string text, int width, HorizontalAlignment alignment)
        {
            index = -1;         //not added to columns collection

            this.name = name;
            this.text = text;
            foreColor = SystemColors.ControlText;
            this.width = width;
            preferredWidth = width;
            horizontalAlign = alignment;
            contentHorizontalAlign = HorizontalAlignment.Left;
            ContentVerticalAlign = VerticalAlignment.Top;
            displayMode = DisplayModeType.TextOnly;
            showSortArrow = true;
            editMode = EditModeType.ReadOnly;

            bindingImages = new Dictionary<object, Bitmap>();
            drawBackgroundWhenHighlighted = true;

            this.useFixedWidth = false;
            this.fixedWidth = 20;

            this.multiLineContentPosition = null;

            this.masterDetailModeEnabled = false;
            this.masterDetailMinimumComboWidth = 200;
            this.masterDetailMaximumComboHeight = 150;
            this.masterDetailComboOwnerDraw = false;
            this.masterDetailUseLetterLookup = true;
            
            editStyle = EditStyleType.OnClick;
            dateTimeFormat = "[smart]";
        }
						
        /// <summary>
        /// Initializes a new instance of the <see cref="DataGridColumn"/> class with the specified column name, column text and width values.
        /// </summary>
        /// <param name="name">The name of the <see cref="DataGridColumn"/>.</param>
        /// <param name="text">The column text.</param>
        /// <param name="width">The column width.</param>
        public DataGridColumn(string name, string text, int width)
            : this(name, text, width, HorizontalAlignment.Left)
        {
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="DataGridColumn"/> class with the specified column text and width values.
        /// </summary>
        /// <param name="text">The column text.</param>
        /// <param name="width">The column width.</param>
        public DataGridColumn(string text, int width)
            : this(String.Empty, text, width, HorizontalAlignment.Left)
        {
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="DataGridColumn"/> class using the column object specified.
        /// </summary>
        /// <param name="dataGridColumn">A <see cref="DataGridColumn"/> object that contains the values to assign to the properties of this column.</param>
        public DataGridColumn(DataGridColumn dataGridColumn)
            : this(dataGridColumn.Name, dataGridColumn.Text, dataGridColumn.Width, HorizontalAlignment.Left)
        {
            // Copies the settings and the index of the source column, but not its owner grid, tag,
            // image, binding, detail column list or master detail key, and master detail mode is
            // not enabled in the copy.
            this.preferredWidth = (dataGridColumn.PreferredWidth);
            this.index = (dataGridColumn.Index);
            this.foreColor = (dataGridColumn.foreColor);
            this.displayIndex = (dataGridColumn.displayIndex);
            horizontalAlign = dataGridColumn.HorizontalAlign;
            contentHorizontalAlign = dataGridColumn.contentHorizontalAlign;
            contentVerticalAlign = dataGridColumn.contentVerticalAlign;
            displayMode = dataGridColumn.DisplayMode;
            showSortArrow = dataGridColumn.ShowSortArrow;
            editMode = dataGridColumn.editMode;
            drawBackgroundWhenHighlighted = dataGridColumn.DrawBackgroundWhenHighlighted;
            useFixedWidth = dataGridColumn.UseFixedWidth;
            fixedWidth = dataGridColumn.FixedWidth;
            multiLineContentPosition = dataGridColumn.multiLineContentPosition;
            masterDetailDisplayProperty = dataGridColumn.masterDetailDisplayProperty;
            masterDetailMinimumComboWidth = dataGridColumn.masterDetailMinimumComboWidth;
            masterDetailMaximumComboHeight = dataGridColumn.masterDetailMaximumComboHeight;
            masterDetailComboOwnerDraw = dataGridColumn.masterDetailComboOwnerDraw;
            masterDetailUseLetterLookup = dataGridColumn.masterDetailUseLetterLookup;
            
            useBindingImages = dataGridColumn.useBindingImages;
            editStyle = dataGridColumn.editStyle;
            // A new dictionary, so image changes on the copy do not affect the source; the bitmaps
            // themselves are shared.
            bindingImages = new Dictionary<object, Bitmap>(dataGridColumn.BindingImages);
            dateTimeFormat = dataGridColumn.dateTimeFormat;
        }
        
        /// <summary>
        /// Sets the column image depending on the bound object boolean property's value. 
        /// The current values could be used on the order displaying as columns.
        /// </summary>
        /// <param name="bindingProperty">Object property name (must be boolean)</param>
        public void SetBindingImage(string bindingProperty)
        {
            this.binding = bindingProperty;
            // Assigns the field directly and keeps any existing binding images, unlike the other
            // overloads.
            useBindingImages = true;
			if (ownerDataGrid != null)
			{
				ownerDataGrid.SetRefreshDataBindingFlag();
			}
        }
        
        /// <summary>
        /// Sets the column image depending on the bound object boolean property's value. 
        /// </summary>
        /// <param name="bindingProperty">Object property name (must be boolean).</param>
        /// <param name="image">The image used when the bound object boolean property's value is True.</param>
        public void SetBindingImage(string bindingProperty, Bitmap image)
        {
            this.binding = bindingProperty;
            // Replaces all earlier images with a single image for the value true.
            bindingImages.Clear();
            bindingImages.Add(true, image);
            useBindingImages = true;
			if (ownerDataGrid != null)
			{
			    ownerDataGrid.SetRefreshDataBindingFlag();
			}
        }
        
        /// <summary>
        /// Sets the column image depending on the bound object boolean property's value. 
        /// </summary>
        /// <param name="image">The image used when the bound object boolean property's value is True.</param>
        public void SetBindingImage(Bitmap image)
        {
            // Clears the binding and does not ask the owner grid to refresh.
            this.binding = null;
            bindingImages.Clear();
            bindingImages.Add(true, image);
            useBindingImages = true;
        }

        /// <summary>
        /// Sets the column images depending on the bound object boolean property's value. 
        /// </summary>
        /// <param name="bindingProperty">Object property name (must be boolean).</param>
        /// <param name="imageWhenTrue">The image used when the bound object boolean property's value is True.</param>
        /// <param name="imageWhenFalse">The image used when the bound object boolean property's value is False.</param>
        public void SetBindingImage(string bindingProperty, Bitmap imageWhenTrue, Bitmap imageWhenFalse)
        {
            this.binding = bindingProperty;
            bindingImages.Clear();
            bindingImages.Add(true, imageWhenTrue);
            bindingImages.Add(false, imageWhenFalse);
            useBindingImages = true;
			if (ownerDataGrid != null)
			{
				ownerDataGrid.SetRefreshDataBindingFlag();
			}
        }

        /// <summary>
        /// Sets the column image depending on the bound object boolean property's value. 
        /// </summary>
        /// <param name="bindingProperty">Object property name (must be boolean).</param>
        /// <param name="dictionary"><see cref="Dictionary{Object, Bitmap}"/> object whose items will be associated with specific binding property value.</param>
        /// <remarks>The key for each object in the dictionary must be specified essentially as the column display mode is image only.</remarks>
        public void SetBindingImage(string bindingProperty, Dictionary<object, Bitmap> dictionary)
        {
            binding = bindingProperty;
            // Copies the dictionary so later changes by the caller do not reach the column.
            bindingImages = new Dictionary<object,Bitmap>(dictionary);
            useBindingImages = true;
			
			if (ownerDataGrid != null)
			{
			  ownerDataGrid.SetRefreshDataBindingFlag();
			}
        }

        /// <summary>
        /// Sets the column to a master detail mode.
        /// </summary>
        public void SetMasterDetailMode(List<DataGridColumn> detailColumns, string key) {
			masterDetailModeEnabled = true;
			// Copies the list; adding columns to the caller's list later does not change the
			// drop-down.
			masterDetailColumnList = new List<DataGridColumn>(detailColumns);
			masterDetailKey = key;
			// Uses the current Binding as the display property, so Binding must be set before this
			// call.
			masterDetailDisplayProperty = binding;
            // Master detail columns always switch to the Immediately edit style.
            editStyle = EditStyleType.Immediately;
            masterDetailModeStyle = MasterDetailModeStyle.OneToN;
        }
        
        /// <summary>
        /// Sets the column to a master detail mode.
        /// </summary>
        /// <param name="detailColumns">Specify columns for the combobox control.</param>
        /// <param name="key">Key property of the combobox items.</param>
        /// <param name="displayProperty">Specifies the binding property that will be displayed when the combo box is hidden.</param>
        public void SetMasterDetailMode(List<DataGridColumn> detailColumns, string key, string displayProperty) {
            masterDetailModeEnabled = true;
            masterDetailColumnList = new List<DataGridColumn>(detailColumns);
            masterDetailKey = key;
            masterDetailDisplayProperty = displayProperty;
            editStyle = EditStyleType.Immediately;
            masterDetailModeStyle = MasterDetailModeStyle.OneToN;
        }

        /// <summary>
        /// Sets the column to a m-to-n master detail mode.
        /// </summary>
        public void SetMToNMasterDetailMode(List<DataGridColumn> detailColumns, string key)
        {
            masterDetailModeEnabled = true;
            masterDetailColumnList = new List<DataGridColumn>(detailColumns);
            masterDetailKey = key;
            // Uses the current Binding as the display property, so Binding must be set before this
            // call.
            masterDetailDisplayProperty = binding;
            editStyle = EditStyleType.Immediately;
            masterDetailModeStyle = MasterDetailModeStyle.MToN;
        }
        
        /// <summary>
        /// Sets the column to a m-to-n master detail mode.
        /// </summary>
        /// <param name="detailColumns">Specify columns for the combobox control.</param>
        /// <param name="key">Key property of the combobox items.</param>
        /// <param name="displayProperty">Specifies the binding property that will be displayed when the combo box is hidden.</param>
        public void SetMToNMasterDetailMode(List<DataGridColumn> detailColumns, string key, string displayProperty)
        {
            masterDetailModeEnabled = true;
            masterDetailColumnList = new List<DataGridColumn>(detailColumns);
            masterDetailKey = key;
            masterDetailDisplayProperty = displayProperty;
            editStyle = EditStyleType.Immediately;
            masterDetailModeStyle = MasterDetailModeStyle.MToN;
        }
    }
}
