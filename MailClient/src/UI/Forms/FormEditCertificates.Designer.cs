namespace MailClient.UI.Forms
{
    partial class FormEditCertificates
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormEditCertificates));
            this.tabCertificates = new System.Windows.Forms.TabControl();
            this.tab_Certificates_Personal = new System.Windows.Forms.TabPage();
            this.controlDataGrid_Personal_Certificates = new MailClient.UI.Controls.ControlDataGrid.ControlDataGrid();
            this.contextMenuStripCertificateActions = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItemView = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemTrustlevel = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemRemove = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStripNoData = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItemImport = new System.Windows.Forms.ToolStripMenuItem();
            this.flow_Personal_ControlButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.button_Personal_Import = new System.Windows.Forms.Button();
            this.button_Personal_View = new System.Windows.Forms.Button();
            this.button_Personal_Trustlevel = new System.Windows.Forms.Button();
            this.button_Personal_Remove = new System.Windows.Forms.Button();
            this.tab_Certificates_Others = new System.Windows.Forms.TabPage();
            this.controlDataGrid_Others_Certificates = new MailClient.UI.Controls.ControlDataGrid.ControlDataGrid();
            this.flow_Others_ControlButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.button_Others_Import = new System.Windows.Forms.Button();
            this.button_Others_View = new System.Windows.Forms.Button();
            this.button_Others_Trustlevel = new System.Windows.Forms.Button();
            this.button_Others_Remove = new System.Windows.Forms.Button();
            this.tab_Certificates_Authorities = new System.Windows.Forms.TabPage();
            this.controlDataGrid_Authorities_Certificates = new MailClient.UI.Controls.ControlDataGrid.ControlDataGrid();
            this.flow_Authorities_ContolButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.button_Authorities_Import = new System.Windows.Forms.Button();
            this.button_Authorities_View = new System.Windows.Forms.Button();
            this.button_Authorities_Trustlevel = new System.Windows.Forms.Button();
            this.button_Authorities_Remove = new System.Windows.Forms.Button();
            this.tab_Certificates_Root = new System.Windows.Forms.TabPage();
            this.controlDataGrid_Root_Certificates = new MailClient.UI.Controls.ControlDataGrid.ControlDataGrid();
            this.flow_Root_ControlButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.button_Root_Import = new System.Windows.Forms.Button();
            this.button_Root_View = new System.Windows.Forms.Button();
            this.button_Root_Trustlevel = new System.Windows.Forms.Button();
            this.button_Root_Remove = new System.Windows.Forms.Button();
            this.button_Close = new System.Windows.Forms.Button();
            this.flow_FormButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.tabCertificates.SuspendLayout();
            this.tab_Certificates_Personal.SuspendLayout();
            this.contextMenuStripCertificateActions.SuspendLayout();
            this.contextMenuStripNoData.SuspendLayout();
            this.flow_Personal_ControlButtons.SuspendLayout();
            this.tab_Certificates_Others.SuspendLayout();
            this.flow_Others_ControlButtons.SuspendLayout();
            this.tab_Certificates_Authorities.SuspendLayout();
            this.flow_Authorities_ContolButtons.SuspendLayout();
            this.tab_Certificates_Root.SuspendLayout();
            this.flow_Root_ControlButtons.SuspendLayout();
            this.flow_FormButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabCertificates
            // 
            this.tabCertificates.Controls.Add(this.tab_Certificates_Personal);
            this.tabCertificates.Controls.Add(this.tab_Certificates_Others);
            this.tabCertificates.Controls.Add(this.tab_Certificates_Authorities);
            this.tabCertificates.Controls.Add(this.tab_Certificates_Root);
            resources.ApplyResources(this.tabCertificates, "tabCertificates");
            this.tabCertificates.Name = "tabCertificates";
            this.tabCertificates.SelectedIndex = 0;
            this.tabCertificates.SelectedIndexChanged += new System.EventHandler(this.tabCertificates_SelectedIndexChanged);
            // 
            // tab_Certificates_Personal
            // 
            this.tab_Certificates_Personal.Controls.Add(this.controlDataGrid_Personal_Certificates);
            this.tab_Certificates_Personal.Controls.Add(this.flow_Personal_ControlButtons);
            resources.ApplyResources(this.tab_Certificates_Personal, "tab_Certificates_Personal");
            this.tab_Certificates_Personal.Name = "tab_Certificates_Personal";
            this.tab_Certificates_Personal.UseVisualStyleBackColor = true;
            // 
            // controlDataGrid_Personal_Certificates
            // 
            this.controlDataGrid_Personal_Certificates.AutoHeight = false;
            this.controlDataGrid_Personal_Certificates.AutomaticallyResizeColumnsToFit = false;
            this.controlDataGrid_Personal_Certificates.BackColor = System.Drawing.SystemColors.Window;
            this.controlDataGrid_Personal_Certificates.BindingFontSelectionProperty = null;
            this.controlDataGrid_Personal_Certificates.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.controlDataGrid_Personal_Certificates.CacheVisibleItems = false;
            this.controlDataGrid_Personal_Certificates.CellSpacing = new System.Windows.Forms.Padding(4, 1, 4, 1);
            this.controlDataGrid_Personal_Certificates.ColumnHeaderContextMenuStrip = null;
            this.controlDataGrid_Personal_Certificates.ColumnHeaderHeight = 20;
            this.controlDataGrid_Personal_Certificates.ColumnHeaderSpacing = new System.Windows.Forms.Padding(4, 1, 4, 1);
            this.controlDataGrid_Personal_Certificates.ContextMenuStrip = this.contextMenuStripCertificateActions;
            resources.ApplyResources(this.controlDataGrid_Personal_Certificates, "controlDataGrid_Personal_Certificates");
            this.controlDataGrid_Personal_Certificates.Editable = false;
            this.controlDataGrid_Personal_Certificates.FocusedIndex = -1;
            this.controlDataGrid_Personal_Certificates.FocusedItem = null;
            this.controlDataGrid_Personal_Certificates.FullRowSelect = false;
            this.controlDataGrid_Personal_Certificates.HideSelection = false;
            this.controlDataGrid_Personal_Certificates.HighlightedFontStyle = System.Drawing.FontStyle.Bold;
            this.controlDataGrid_Personal_Certificates.HoveredIndex = -1;
            this.controlDataGrid_Personal_Certificates.HoveredItem = null;
            this.controlDataGrid_Personal_Certificates.HoverSelection = false;
            this.controlDataGrid_Personal_Certificates.MaxAutoHeightRows = 5;
            this.controlDataGrid_Personal_Certificates.MultiLine = false;
            this.controlDataGrid_Personal_Certificates.MultilineHorizontalMargin = 2;
            this.controlDataGrid_Personal_Certificates.MultilineLineHeight = 17;
            this.controlDataGrid_Personal_Certificates.MultilineMaxNumberOfLines = 2;
            this.controlDataGrid_Personal_Certificates.MultilineVerticalMargin = 2;
            this.controlDataGrid_Personal_Certificates.MultiSelect = true;
            this.controlDataGrid_Personal_Certificates.Name = "controlDataGrid_Personal_Certificates";
            this.controlDataGrid_Personal_Certificates.NoDataContextMenuStrip = this.contextMenuStripNoData;
            this.controlDataGrid_Personal_Certificates.OwnerDraw = false;
            this.controlDataGrid_Personal_Certificates.RowCount = 0;
            this.controlDataGrid_Personal_Certificates.RowHeight = 17;
            this.controlDataGrid_Personal_Certificates.ScrollDownWithNewItems = true;
            this.controlDataGrid_Personal_Certificates.ShowColumnHeader = true;
            this.controlDataGrid_Personal_Certificates.ShowFocusRectangle = true;
            this.controlDataGrid_Personal_Certificates.ShowGrid = true;
            this.controlDataGrid_Personal_Certificates.ShowGridInMultilineMode = true;
            this.controlDataGrid_Personal_Certificates.SortColumn = null;
            this.controlDataGrid_Personal_Certificates.SortOrder = System.Windows.Forms.SortOrder.None;
            this.controlDataGrid_Personal_Certificates.UseBindingFontSelection = false;
            this.controlDataGrid_Personal_Certificates.UseDoubleBuffering = true;
            this.controlDataGrid_Personal_Certificates.UseLetterLookup = false;
            this.controlDataGrid_Personal_Certificates.UseSorting = false;
            this.controlDataGrid_Personal_Certificates.MouseClick += new System.Windows.Forms.MouseEventHandler(this.controlDataGridCertificates_MouseClick);
            this.controlDataGrid_Personal_Certificates.DoubleClick += new System.EventHandler(this.controlDataGrid_Certificates_DoubleClick);
            this.controlDataGrid_Personal_Certificates.SelectedIndicesChanged += new System.EventHandler<System.EventArgs>(this.controlDataGrid_Personal_Certificates_SelectedIndicesChanged);
            this.controlDataGrid_Personal_Certificates.KeyDown += new System.Windows.Forms.KeyEventHandler(this.controlDataGrid_Certificates_KeyDown);
            // 
            // contextMenuStripCertificateActions
            // 
            this.contextMenuStripCertificateActions.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemView,
            this.toolStripMenuItemTrustlevel,
            this.toolStripMenuItemRemove});
            this.contextMenuStripCertificateActions.Name = "contextMenuStripCertificateActions";
            resources.ApplyResources(this.contextMenuStripCertificateActions, "contextMenuStripCertificateActions");
            // 
            // toolStripMenuItemView
            // 
            this.toolStripMenuItemView.Name = "toolStripMenuItemView";
            resources.ApplyResources(this.toolStripMenuItemView, "toolStripMenuItemView");
            this.toolStripMenuItemView.Click += new System.EventHandler(this.toolStripMenuItemView_Click);
            // 
            // toolStripMenuItemTrustlevel
            // 
            this.toolStripMenuItemTrustlevel.Name = "toolStripMenuItemTrustlevel";
            resources.ApplyResources(this.toolStripMenuItemTrustlevel, "toolStripMenuItemTrustlevel");
            this.toolStripMenuItemTrustlevel.Click += new System.EventHandler(this.toolStripMenuItemTrustlevel_Click);
            // 
            // toolStripMenuItemRemove
            // 
            this.toolStripMenuItemRemove.Name = "toolStripMenuItemRemove";
            resources.ApplyResources(this.toolStripMenuItemRemove, "toolStripMenuItemRemove");
            this.toolStripMenuItemRemove.Click += new System.EventHandler(this.toolStripMenuItemRemove_Click);
            // 
            // contextMenuStripNoData
            // 
            this.contextMenuStripNoData.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemImport});
            this.contextMenuStripNoData.Name = "contextMenuStripNoData";
            resources.ApplyResources(this.contextMenuStripNoData, "contextMenuStripNoData");
            // 
            // toolStripMenuItemImport
            // 
            this.toolStripMenuItemImport.Name = "toolStripMenuItemImport";
            resources.ApplyResources(this.toolStripMenuItemImport, "toolStripMenuItemImport");
            this.toolStripMenuItemImport.Click += new System.EventHandler(this.toolStripMenuItemImport_Click);
            // 
            // flow_Personal_ControlButtons
            // 
            resources.ApplyResources(this.flow_Personal_ControlButtons, "flow_Personal_ControlButtons");
            this.flow_Personal_ControlButtons.Controls.Add(this.button_Personal_Import);
            this.flow_Personal_ControlButtons.Controls.Add(this.button_Personal_View);
            this.flow_Personal_ControlButtons.Controls.Add(this.button_Personal_Trustlevel);
            this.flow_Personal_ControlButtons.Controls.Add(this.button_Personal_Remove);
            this.flow_Personal_ControlButtons.Name = "flow_Personal_ControlButtons";
            // 
            // button_Personal_Import
            // 
            resources.ApplyResources(this.button_Personal_Import, "button_Personal_Import");
            this.button_Personal_Import.Name = "button_Personal_Import";
            this.button_Personal_Import.UseVisualStyleBackColor = true;
            this.button_Personal_Import.Click += new System.EventHandler(this.button_Import_Click);
            // 
            // button_Personal_View
            // 
            resources.ApplyResources(this.button_Personal_View, "button_Personal_View");
            this.button_Personal_View.Name = "button_Personal_View";
            this.button_Personal_View.UseVisualStyleBackColor = true;
            this.button_Personal_View.Click += new System.EventHandler(this.button_View_Click);
            // 
            // button_Personal_Trustlevel
            // 
            resources.ApplyResources(this.button_Personal_Trustlevel, "button_Personal_Trustlevel");
            this.button_Personal_Trustlevel.Name = "button_Personal_Trustlevel";
            this.button_Personal_Trustlevel.UseVisualStyleBackColor = true;
            this.button_Personal_Trustlevel.Click += new System.EventHandler(this.button_Trustlevel_Click);
            // 
            // button_Personal_Remove
            // 
            resources.ApplyResources(this.button_Personal_Remove, "button_Personal_Remove");
            this.button_Personal_Remove.Name = "button_Personal_Remove";
            this.button_Personal_Remove.UseVisualStyleBackColor = true;
            this.button_Personal_Remove.Click += new System.EventHandler(this.button_Remove_Click);
            // 
            // tab_Certificates_Others
            // 
            this.tab_Certificates_Others.Controls.Add(this.controlDataGrid_Others_Certificates);
            this.tab_Certificates_Others.Controls.Add(this.flow_Others_ControlButtons);
            resources.ApplyResources(this.tab_Certificates_Others, "tab_Certificates_Others");
            this.tab_Certificates_Others.Name = "tab_Certificates_Others";
            this.tab_Certificates_Others.UseVisualStyleBackColor = true;
            // 
            // controlDataGrid_Others_Certificates
            // 
            this.controlDataGrid_Others_Certificates.AutoHeight = false;
            this.controlDataGrid_Others_Certificates.AutomaticallyResizeColumnsToFit = false;
            this.controlDataGrid_Others_Certificates.BackColor = System.Drawing.SystemColors.Window;
            this.controlDataGrid_Others_Certificates.BindingFontSelectionProperty = null;
            this.controlDataGrid_Others_Certificates.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.controlDataGrid_Others_Certificates.CacheVisibleItems = false;
            this.controlDataGrid_Others_Certificates.CellSpacing = new System.Windows.Forms.Padding(4, 1, 4, 1);
            this.controlDataGrid_Others_Certificates.ColumnHeaderContextMenuStrip = null;
            this.controlDataGrid_Others_Certificates.ColumnHeaderHeight = 20;
            this.controlDataGrid_Others_Certificates.ColumnHeaderSpacing = new System.Windows.Forms.Padding(4, 1, 4, 1);
            this.controlDataGrid_Others_Certificates.ContextMenuStrip = this.contextMenuStripCertificateActions;
            resources.ApplyResources(this.controlDataGrid_Others_Certificates, "controlDataGrid_Others_Certificates");
            this.controlDataGrid_Others_Certificates.Editable = false;
            this.controlDataGrid_Others_Certificates.FocusedIndex = -1;
            this.controlDataGrid_Others_Certificates.FocusedItem = null;
            this.controlDataGrid_Others_Certificates.FullRowSelect = false;
            this.controlDataGrid_Others_Certificates.HideSelection = false;
            this.controlDataGrid_Others_Certificates.HighlightedFontStyle = System.Drawing.FontStyle.Bold;
            this.controlDataGrid_Others_Certificates.HoveredIndex = -1;
            this.controlDataGrid_Others_Certificates.HoveredItem = null;
            this.controlDataGrid_Others_Certificates.HoverSelection = false;
            this.controlDataGrid_Others_Certificates.MaxAutoHeightRows = 5;
            this.controlDataGrid_Others_Certificates.MultiLine = false;
            this.controlDataGrid_Others_Certificates.MultilineHorizontalMargin = 2;
            this.controlDataGrid_Others_Certificates.MultilineLineHeight = 17;
            this.controlDataGrid_Others_Certificates.MultilineMaxNumberOfLines = 2;
            this.controlDataGrid_Others_Certificates.MultilineVerticalMargin = 2;
            this.controlDataGrid_Others_Certificates.MultiSelect = true;
            this.controlDataGrid_Others_Certificates.Name = "controlDataGrid_Others_Certificates";
            this.controlDataGrid_Others_Certificates.NoDataContextMenuStrip = this.contextMenuStripNoData;
            this.controlDataGrid_Others_Certificates.OwnerDraw = false;
            this.controlDataGrid_Others_Certificates.RowCount = 0;
            this.controlDataGrid_Others_Certificates.RowHeight = 17;
            this.controlDataGrid_Others_Certificates.ScrollDownWithNewItems = true;
            this.controlDataGrid_Others_Certificates.ShowColumnHeader = true;
            this.controlDataGrid_Others_Certificates.ShowFocusRectangle = true;
            this.controlDataGrid_Others_Certificates.ShowGrid = true;
            this.controlDataGrid_Others_Certificates.ShowGridInMultilineMode = true;
            this.controlDataGrid_Others_Certificates.SortColumn = null;
            this.controlDataGrid_Others_Certificates.SortOrder = System.Windows.Forms.SortOrder.None;
            this.controlDataGrid_Others_Certificates.UseBindingFontSelection = false;
            this.controlDataGrid_Others_Certificates.UseDoubleBuffering = true;
            this.controlDataGrid_Others_Certificates.UseLetterLookup = false;
            this.controlDataGrid_Others_Certificates.UseSorting = false;
            this.controlDataGrid_Others_Certificates.MouseClick += new System.Windows.Forms.MouseEventHandler(this.controlDataGridCertificates_MouseClick);
            this.controlDataGrid_Others_Certificates.DoubleClick += new System.EventHandler(this.controlDataGrid_Certificates_DoubleClick);
            this.controlDataGrid_Others_Certificates.SelectedIndicesChanged += new System.EventHandler<System.EventArgs>(this.controlDataGrid_Others_Certificates_SelectedIndicesChanged);
            this.controlDataGrid_Others_Certificates.KeyDown += new System.Windows.Forms.KeyEventHandler(this.controlDataGrid_Certificates_KeyDown);
            // 
            // flow_Others_ControlButtons
            // 
            resources.ApplyResources(this.flow_Others_ControlButtons, "flow_Others_ControlButtons");
            this.flow_Others_ControlButtons.Controls.Add(this.button_Others_Import);
            this.flow_Others_ControlButtons.Controls.Add(this.button_Others_View);
            this.flow_Others_ControlButtons.Controls.Add(this.button_Others_Trustlevel);
            this.flow_Others_ControlButtons.Controls.Add(this.button_Others_Remove);
            this.flow_Others_ControlButtons.Name = "flow_Others_ControlButtons";
            // 
            // button_Others_Import
            // 
            resources.ApplyResources(this.button_Others_Import, "button_Others_Import");
            this.button_Others_Import.Name = "button_Others_Import";
            this.button_Others_Import.UseVisualStyleBackColor = true;
            this.button_Others_Import.Click += new System.EventHandler(this.button_Import_Click);
            // 
            // button_Others_View
            // 
            resources.ApplyResources(this.button_Others_View, "button_Others_View");
            this.button_Others_View.Name = "button_Others_View";
            this.button_Others_View.UseVisualStyleBackColor = true;
            this.button_Others_View.Click += new System.EventHandler(this.button_View_Click);
            // 
            // button_Others_Trustlevel
            // 
            resources.ApplyResources(this.button_Others_Trustlevel, "button_Others_Trustlevel");
            this.button_Others_Trustlevel.Name = "button_Others_Trustlevel";
            this.button_Others_Trustlevel.UseVisualStyleBackColor = true;
            this.button_Others_Trustlevel.Click += new System.EventHandler(this.button_Trustlevel_Click);
            // 
            // button_Others_Remove
            // 
            resources.ApplyResources(this.button_Others_Remove, "button_Others_Remove");
            this.button_Others_Remove.Name = "button_Others_Remove";
            this.button_Others_Remove.UseVisualStyleBackColor = true;
            this.button_Others_Remove.Click += new System.EventHandler(this.button_Remove_Click);
            // 
            // tab_Certificates_Authorities
            // 
            this.tab_Certificates_Authorities.Controls.Add(this.controlDataGrid_Authorities_Certificates);
            this.tab_Certificates_Authorities.Controls.Add(this.flow_Authorities_ContolButtons);
            resources.ApplyResources(this.tab_Certificates_Authorities, "tab_Certificates_Authorities");
            this.tab_Certificates_Authorities.Name = "tab_Certificates_Authorities";
            this.tab_Certificates_Authorities.UseVisualStyleBackColor = true;
            // 
            // controlDataGrid_Authorities_Certificates
            // 
            this.controlDataGrid_Authorities_Certificates.AutoHeight = false;
            this.controlDataGrid_Authorities_Certificates.AutomaticallyResizeColumnsToFit = false;
            this.controlDataGrid_Authorities_Certificates.BackColor = System.Drawing.SystemColors.Window;
            this.controlDataGrid_Authorities_Certificates.BindingFontSelectionProperty = null;
            this.controlDataGrid_Authorities_Certificates.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.controlDataGrid_Authorities_Certificates.CacheVisibleItems = false;
            this.controlDataGrid_Authorities_Certificates.CellSpacing = new System.Windows.Forms.Padding(4, 1, 4, 1);
            this.controlDataGrid_Authorities_Certificates.ColumnHeaderContextMenuStrip = null;
            this.controlDataGrid_Authorities_Certificates.ColumnHeaderHeight = 20;
            this.controlDataGrid_Authorities_Certificates.ColumnHeaderSpacing = new System.Windows.Forms.Padding(4, 1, 4, 1);
            this.controlDataGrid_Authorities_Certificates.ContextMenuStrip = this.contextMenuStripCertificateActions;
            resources.ApplyResources(this.controlDataGrid_Authorities_Certificates, "controlDataGrid_Authorities_Certificates");
            this.controlDataGrid_Authorities_Certificates.Editable = false;
            this.controlDataGrid_Authorities_Certificates.FocusedIndex = -1;
            this.controlDataGrid_Authorities_Certificates.FocusedItem = null;
            this.controlDataGrid_Authorities_Certificates.FullRowSelect = false;
            this.controlDataGrid_Authorities_Certificates.HideSelection = false;
            this.controlDataGrid_Authorities_Certificates.HighlightedFontStyle = System.Drawing.FontStyle.Bold;
            this.controlDataGrid_Authorities_Certificates.HoveredIndex = -1;
            this.controlDataGrid_Authorities_Certificates.HoveredItem = null;
            this.controlDataGrid_Authorities_Certificates.HoverSelection = false;
            this.controlDataGrid_Authorities_Certificates.MaxAutoHeightRows = 5;
            this.controlDataGrid_Authorities_Certificates.MultiLine = false;
            this.controlDataGrid_Authorities_Certificates.MultilineHorizontalMargin = 2;
            this.controlDataGrid_Authorities_Certificates.MultilineLineHeight = 17;
            this.controlDataGrid_Authorities_Certificates.MultilineMaxNumberOfLines = 2;
            this.controlDataGrid_Authorities_Certificates.MultilineVerticalMargin = 2;
            this.controlDataGrid_Authorities_Certificates.MultiSelect = true;
            this.controlDataGrid_Authorities_Certificates.Name = "controlDataGrid_Authorities_Certificates";
            this.controlDataGrid_Authorities_Certificates.NoDataContextMenuStrip = this.contextMenuStripNoData;
            this.controlDataGrid_Authorities_Certificates.OwnerDraw = false;
            this.controlDataGrid_Authorities_Certificates.RowCount = 0;
            this.controlDataGrid_Authorities_Certificates.RowHeight = 17;
            this.controlDataGrid_Authorities_Certificates.ScrollDownWithNewItems = true;
            this.controlDataGrid_Authorities_Certificates.ShowColumnHeader = true;
            this.controlDataGrid_Authorities_Certificates.ShowFocusRectangle = true;
            this.controlDataGrid_Authorities_Certificates.ShowGrid = true;
            this.controlDataGrid_Authorities_Certificates.ShowGridInMultilineMode = true;
            this.controlDataGrid_Authorities_Certificates.SortColumn = null;
            this.controlDataGrid_Authorities_Certificates.SortOrder = System.Windows.Forms.SortOrder.None;
            this.controlDataGrid_Authorities_Certificates.UseBindingFontSelection = false;
            this.controlDataGrid_Authorities_Certificates.UseDoubleBuffering = true;
            this.controlDataGrid_Authorities_Certificates.UseLetterLookup = false;
            this.controlDataGrid_Authorities_Certificates.UseSorting = false;
            this.controlDataGrid_Authorities_Certificates.MouseClick += new System.Windows.Forms.MouseEventHandler(this.controlDataGridCertificates_MouseClick);
            this.controlDataGrid_Authorities_Certificates.DoubleClick += new System.EventHandler(this.controlDataGrid_Certificates_DoubleClick);
            this.controlDataGrid_Authorities_Certificates.SelectedIndicesChanged += new System.EventHandler<System.EventArgs>(this.controlDataGrid_Authorities_Certificates_SelectedIndicesChanged);
            this.controlDataGrid_Authorities_Certificates.KeyDown += new System.Windows.Forms.KeyEventHandler(this.controlDataGrid_Certificates_KeyDown);
            // 
            // flow_Authorities_ContolButtons
            // 
            resources.ApplyResources(this.flow_Authorities_ContolButtons, "flow_Authorities_ContolButtons");
            this.flow_Authorities_ContolButtons.Controls.Add(this.button_Authorities_Import);
            this.flow_Authorities_ContolButtons.Controls.Add(this.button_Authorities_View);
            this.flow_Authorities_ContolButtons.Controls.Add(this.button_Authorities_Trustlevel);
            this.flow_Authorities_ContolButtons.Controls.Add(this.button_Authorities_Remove);
            this.flow_Authorities_ContolButtons.Name = "flow_Authorities_ContolButtons";
            // 
            // button_Authorities_Import
            // 
            resources.ApplyResources(this.button_Authorities_Import, "button_Authorities_Import");
            this.button_Authorities_Import.Name = "button_Authorities_Import";
            this.button_Authorities_Import.UseVisualStyleBackColor = true;
            this.button_Authorities_Import.Click += new System.EventHandler(this.button_Import_Click);
            // 
            // button_Authorities_View
            // 
            resources.ApplyResources(this.button_Authorities_View, "button_Authorities_View");
            this.button_Authorities_View.Name = "button_Authorities_View";
            this.button_Authorities_View.UseVisualStyleBackColor = true;
            this.button_Authorities_View.Click += new System.EventHandler(this.button_View_Click);
            // 
            // button_Authorities_Trustlevel
            // 
            resources.ApplyResources(this.button_Authorities_Trustlevel, "button_Authorities_Trustlevel");
            this.button_Authorities_Trustlevel.Name = "button_Authorities_Trustlevel";
            this.button_Authorities_Trustlevel.UseVisualStyleBackColor = true;
            this.button_Authorities_Trustlevel.Click += new System.EventHandler(this.button_Trustlevel_Click);
            // 
            // button_Authorities_Remove
            // 
            resources.ApplyResources(this.button_Authorities_Remove, "button_Authorities_Remove");
            this.button_Authorities_Remove.Name = "button_Authorities_Remove";
            this.button_Authorities_Remove.UseVisualStyleBackColor = true;
            this.button_Authorities_Remove.Click += new System.EventHandler(this.button_Remove_Click);
            // 
            // tab_Certificates_Root
            // 
            this.tab_Certificates_Root.Controls.Add(this.controlDataGrid_Root_Certificates);
            this.tab_Certificates_Root.Controls.Add(this.flow_Root_ControlButtons);
            resources.ApplyResources(this.tab_Certificates_Root, "tab_Certificates_Root");
            this.tab_Certificates_Root.Name = "tab_Certificates_Root";
            this.tab_Certificates_Root.UseVisualStyleBackColor = true;
            // 
            // controlDataGrid_Root_Certificates
            // 
            this.controlDataGrid_Root_Certificates.AutoHeight = false;
            this.controlDataGrid_Root_Certificates.AutomaticallyResizeColumnsToFit = false;
            this.controlDataGrid_Root_Certificates.BackColor = System.Drawing.SystemColors.Window;
            this.controlDataGrid_Root_Certificates.BindingFontSelectionProperty = null;
            this.controlDataGrid_Root_Certificates.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.controlDataGrid_Root_Certificates.CacheVisibleItems = false;
            this.controlDataGrid_Root_Certificates.CellSpacing = new System.Windows.Forms.Padding(4, 1, 4, 1);
            this.controlDataGrid_Root_Certificates.ColumnHeaderContextMenuStrip = null;
            this.controlDataGrid_Root_Certificates.ColumnHeaderHeight = 20;
            this.controlDataGrid_Root_Certificates.ColumnHeaderSpacing = new System.Windows.Forms.Padding(4, 1, 4, 1);
            this.controlDataGrid_Root_Certificates.ContextMenuStrip = this.contextMenuStripCertificateActions;
            resources.ApplyResources(this.controlDataGrid_Root_Certificates, "controlDataGrid_Root_Certificates");
            this.controlDataGrid_Root_Certificates.Editable = false;
            this.controlDataGrid_Root_Certificates.FocusedIndex = -1;
            this.controlDataGrid_Root_Certificates.FocusedItem = null;
            this.controlDataGrid_Root_Certificates.FullRowSelect = false;
            this.controlDataGrid_Root_Certificates.HideSelection = false;
            this.controlDataGrid_Root_Certificates.HighlightedFontStyle = System.Drawing.FontStyle.Bold;
            this.controlDataGrid_Root_Certificates.HoveredIndex = -1;
            this.controlDataGrid_Root_Certificates.HoveredItem = null;
            this.controlDataGrid_Root_Certificates.HoverSelection = false;
            this.controlDataGrid_Root_Certificates.MaxAutoHeightRows = 5;
            this.controlDataGrid_Root_Certificates.MultiLine = false;
            this.controlDataGrid_Root_Certificates.MultilineHorizontalMargin = 2;
            this.controlDataGrid_Root_Certificates.MultilineLineHeight = 17;
            this.controlDataGrid_Root_Certificates.MultilineMaxNumberOfLines = 2;
            this.controlDataGrid_Root_Certificates.MultilineVerticalMargin = 2;
            this.controlDataGrid_Root_Certificates.MultiSelect = true;
            this.controlDataGrid_Root_Certificates.Name = "controlDataGrid_Root_Certificates";
            this.controlDataGrid_Root_Certificates.NoDataContextMenuStrip = this.contextMenuStripNoData;
            this.controlDataGrid_Root_Certificates.OwnerDraw = false;
            this.controlDataGrid_Root_Certificates.RowCount = 0;
            this.controlDataGrid_Root_Certificates.RowHeight = 17;
            this.controlDataGrid_Root_Certificates.ScrollDownWithNewItems = true;
            this.controlDataGrid_Root_Certificates.ShowColumnHeader = true;
            this.controlDataGrid_Root_Certificates.ShowFocusRectangle = true;
            this.controlDataGrid_Root_Certificates.ShowGrid = true;
            this.controlDataGrid_Root_Certificates.ShowGridInMultilineMode = true;
            this.controlDataGrid_Root_Certificates.SortColumn = null;
            this.controlDataGrid_Root_Certificates.SortOrder = System.Windows.Forms.SortOrder.None;
            this.controlDataGrid_Root_Certificates.UseBindingFontSelection = false;
            this.controlDataGrid_Root_Certificates.UseDoubleBuffering = true;
            this.controlDataGrid_Root_Certificates.UseLetterLookup = false;
            this.controlDataGrid_Root_Certificates.UseSorting = false;
            this.controlDataGrid_Root_Certificates.MouseClick += new System.Windows.Forms.MouseEventHandler(this.controlDataGridCertificates_MouseClick);
            this.controlDataGrid_Root_Certificates.DoubleClick += new System.EventHandler(this.controlDataGrid_Certificates_DoubleClick);
            this.controlDataGrid_Root_Certificates.SelectedIndicesChanged += new System.EventHandler<System.EventArgs>(this.controlDataGrid_Root_Certificates_SelectedIndicesChanged);
            this.controlDataGrid_Root_Certificates.KeyDown += new System.Windows.Forms.KeyEventHandler(this.controlDataGrid_Certificates_KeyDown);
            // 
            // flow_Root_ControlButtons
            // 
            resources.ApplyResources(this.flow_Root_ControlButtons, "flow_Root_ControlButtons");
            this.flow_Root_ControlButtons.Controls.Add(this.button_Root_Import);
            this.flow_Root_ControlButtons.Controls.Add(this.button_Root_View);
            this.flow_Root_ControlButtons.Controls.Add(this.button_Root_Trustlevel);
            this.flow_Root_ControlButtons.Controls.Add(this.button_Root_Remove);
            this.flow_Root_ControlButtons.Name = "flow_Root_ControlButtons";
            // 
            // button_Root_Import
            // 
            resources.ApplyResources(this.button_Root_Import, "button_Root_Import");
            this.button_Root_Import.Name = "button_Root_Import";
            this.button_Root_Import.UseVisualStyleBackColor = true;
            this.button_Root_Import.Click += new System.EventHandler(this.button_Import_Click);
            // 
            // button_Root_View
            // 
            resources.ApplyResources(this.button_Root_View, "button_Root_View");
            this.button_Root_View.Name = "button_Root_View";
            this.button_Root_View.UseVisualStyleBackColor = true;
            this.button_Root_View.Click += new System.EventHandler(this.button_View_Click);
            // 
            // button_Root_Trustlevel
            // 
            resources.ApplyResources(this.button_Root_Trustlevel, "button_Root_Trustlevel");
            this.button_Root_Trustlevel.Name = "button_Root_Trustlevel";
            this.button_Root_Trustlevel.UseVisualStyleBackColor = true;
            this.button_Root_Trustlevel.Click += new System.EventHandler(this.button_Trustlevel_Click);
            // 
            // button_Root_Remove
            // 
            resources.ApplyResources(this.button_Root_Remove, "button_Root_Remove");
            this.button_Root_Remove.Name = "button_Root_Remove";
            this.button_Root_Remove.UseVisualStyleBackColor = true;
            this.button_Root_Remove.Click += new System.EventHandler(this.button_Remove_Click);
            // 
            // button_Close
            // 
            resources.ApplyResources(this.button_Close, "button_Close");
            this.button_Close.Name = "button_Close";
            this.button_Close.UseVisualStyleBackColor = true;
            this.button_Close.Click += new System.EventHandler(this.button_Close_Click);
            // 
            // flow_FormButtons
            // 
            resources.ApplyResources(this.flow_FormButtons, "flow_FormButtons");
            this.flow_FormButtons.Controls.Add(this.button_Close);
            this.flow_FormButtons.Name = "flow_FormButtons";
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // columnHeader2
            // 
            resources.ApplyResources(this.columnHeader2, "columnHeader2");
            // 
            // columnHeader3
            // 
            resources.ApplyResources(this.columnHeader3, "columnHeader3");
            // 
            // FormEditCertificates
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabCertificates);
            this.Controls.Add(this.flow_FormButtons);
            this.Name = "FormEditCertificates";
            this.ShowIcon = false;
            this.tabCertificates.ResumeLayout(false);
            this.tab_Certificates_Personal.ResumeLayout(false);
            this.tab_Certificates_Personal.PerformLayout();
            this.contextMenuStripCertificateActions.ResumeLayout(false);
            this.contextMenuStripNoData.ResumeLayout(false);
            this.flow_Personal_ControlButtons.ResumeLayout(false);
            this.tab_Certificates_Others.ResumeLayout(false);
            this.tab_Certificates_Others.PerformLayout();
            this.flow_Others_ControlButtons.ResumeLayout(false);
            this.tab_Certificates_Authorities.ResumeLayout(false);
            this.tab_Certificates_Authorities.PerformLayout();
            this.flow_Authorities_ContolButtons.ResumeLayout(false);
            this.tab_Certificates_Root.ResumeLayout(false);
            this.tab_Certificates_Root.PerformLayout();
            this.flow_Root_ControlButtons.ResumeLayout(false);
            this.flow_FormButtons.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TabControl tabCertificates;
        private System.Windows.Forms.TabPage tab_Certificates_Personal;
        private System.Windows.Forms.TabPage tab_Certificates_Others;
        private System.Windows.Forms.FlowLayoutPanel flow_Personal_ControlButtons;
        private System.Windows.Forms.Button button_Personal_Import;
        private System.Windows.Forms.Button button_Personal_View;
        private System.Windows.Forms.Button button_Personal_Remove;
        private System.Windows.Forms.Button button_Close;
        private System.Windows.Forms.FlowLayoutPanel flow_FormButtons;
        private System.Windows.Forms.FlowLayoutPanel flow_Others_ControlButtons;
        private System.Windows.Forms.Button button_Others_Import;
        private System.Windows.Forms.Button button_Others_View;
        private System.Windows.Forms.Button button_Others_Remove;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.TabPage tab_Certificates_Authorities;
        private MailClient.UI.Controls.ControlDataGrid.ControlDataGrid controlDataGrid_Authorities_Certificates;
        private System.Windows.Forms.FlowLayoutPanel flow_Authorities_ContolButtons;
        private System.Windows.Forms.Button button_Authorities_Import;
        private System.Windows.Forms.Button button_Authorities_View;
        private System.Windows.Forms.Button button_Authorities_Remove;
        private MailClient.UI.Controls.ControlDataGrid.ControlDataGrid controlDataGrid_Personal_Certificates;
        private MailClient.UI.Controls.ControlDataGrid.ControlDataGrid controlDataGrid_Others_Certificates;
        private System.Windows.Forms.TabPage tab_Certificates_Root;
        private MailClient.UI.Controls.ControlDataGrid.ControlDataGrid controlDataGrid_Root_Certificates;
        private System.Windows.Forms.FlowLayoutPanel flow_Root_ControlButtons;
        private System.Windows.Forms.Button button_Root_Import;
        private System.Windows.Forms.Button button_Root_View;
        private System.Windows.Forms.Button button_Root_Remove;
        private System.Windows.Forms.ContextMenuStrip contextMenuStripCertificateActions;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemView;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemRemove;
        private System.Windows.Forms.Button button_Personal_Trustlevel;
        private System.Windows.Forms.Button button_Others_Trustlevel;
        private System.Windows.Forms.Button button_Authorities_Trustlevel;
        private System.Windows.Forms.Button button_Root_Trustlevel;
        private System.Windows.Forms.ContextMenuStrip contextMenuStripNoData;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemTrustlevel;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemImport;
    }
}
