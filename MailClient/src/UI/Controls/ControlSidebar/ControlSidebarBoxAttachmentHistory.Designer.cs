using System.Drawing;
using System.Windows.Forms;

namespace MailClient.UI.Controls.ControlSidebar
{
	partial class ControlSidebarBoxAttachmentHistory
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private ControlWaiting controlWaiting;
		private MailClient.UI.Controls.ControlDataGrid.ControlDataGrid controlDataGrid;
		private System.Windows.Forms.ImageList imageListIcons;
		private ControlFilter controlFilter;
		private Timer timerAttachmentDetailsShow;
		private ContextMenuStrip contextMenuStrip;
		private ToolStripMenuItem menuItem_Context_Open;
		private ToolStripMenuItem menuItem_Context_Save;
		private ToolStripSeparator toolStripMenuItem1;
		private ToolStripMenuItem menuItem_Context_SelectAll;
		private ToolStripLookButton toolStripLookButtonShowOutgoing;
		private ToolStripLookButton toolStripLookButtonShowIncoming;
		private History.AttachmentHistory attachmentHistory;
		private ControlToolbar controlToolbar;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripMenuItem menuItem_Context_OpenMessage;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			attachmentDetailsManager.Dispose();

			if( disposing && (components != null) )
				components.Dispose();

			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ControlSidebarBoxAttachmentHistory));
			this.controlWaiting = new ControlWaiting();
			this.controlDataGrid = new MailClient.UI.Controls.ControlDataGrid.ControlDataGrid();
			this.contextMenuStrip = new ContextMenuStrip(this.components);
			this.menuItem_Context_Open = new ToolStripMenuItem();
			this.menuItem_Context_Save = new ToolStripMenuItem();
			this.toolStripMenuItem1 = new ToolStripSeparator();
			this.menuItem_Context_SelectAll = new ToolStripMenuItem();
			this.imageListIcons = new System.Windows.Forms.ImageList(this.components);
			this.controlFilter = new ControlFilter();
			this.timerAttachmentDetailsShow = new Timer(this.components);
			this.toolStripLookButtonShowOutgoing = new ToolStripLookButton();
			this.toolStripLookButtonShowIncoming = new ToolStripLookButton();
			this.attachmentHistory = new History.AttachmentHistory(this.components);
			this.controlToolbar = new ControlToolbar();
			this.toolStripSeparator1 = new ToolStripSeparator();
			this.menuItem_Context_OpenMessage = new System.Windows.Forms.ToolStripMenuItem();
			this.contextMenuStrip.SuspendLayout();
			this.controlToolbar.SuspendLayout();
			this.SuspendLayout();
			// 
			// controlWaiting
			// 
			this.controlWaiting.BackColor = Color.Transparent;
			resources.ApplyResources(this.controlWaiting, "controlWaiting");
			this.controlWaiting.ImageAlignment = ControlWaiting.ImageAlignmentType.Center;
			this.controlWaiting.Name = "controlWaiting";
			// 
			// controlDataGrid
			// 
			this.controlDataGrid.AllowDrop = true;
			this.controlDataGrid.AutoHeight = false;
			this.controlDataGrid.AutomaticallyResizeColumnsToFit = true;
			this.controlDataGrid.BackColor = SystemColors.Window;
			this.controlDataGrid.BindingFontSelectionProperty = null;
			this.controlDataGrid.CacheVisibleItems = false;
			this.controlDataGrid.CellSpacing = new System.Windows.Forms.Padding(4, 1, 4, 1);
			this.controlDataGrid.ColumnHeaderContextMenuStrip = null;
			this.controlDataGrid.ColumnHeaderHeight = 20;
			this.controlDataGrid.ColumnHeaderSpacing = new System.Windows.Forms.Padding(4, 1, 4, 1);
			this.controlDataGrid.ContextMenuStrip = this.contextMenuStrip;
			resources.ApplyResources(this.controlDataGrid, "controlDataGrid");
			this.controlDataGrid.Editable = false;
			this.controlDataGrid.FocusedIndex = -1;
			this.controlDataGrid.FocusedItem = null;
			this.controlDataGrid.FullRowSelect = false;
			this.controlDataGrid.HideSelection = false;
			this.controlDataGrid.HighlightedFontStyle = FontStyle.Bold;
			this.controlDataGrid.HoveredIndex = -1;
			this.controlDataGrid.HoveredItem = null;
			this.controlDataGrid.HoverSelection = false;
			this.controlDataGrid.MaxAutoHeightRows = 5;
			this.controlDataGrid.MultiLine = true;
			this.controlDataGrid.MultilineHorizontalMargin = 2;
			this.controlDataGrid.MultilineLineHeight = 17;
			this.controlDataGrid.MultilineMaxNumberOfLines = 1;
			this.controlDataGrid.MultilineVerticalMargin = 2;
			this.controlDataGrid.MultiSelect = true;
			this.controlDataGrid.Name = "controlDataGrid";
			this.controlDataGrid.NoDataContextMenuStrip = null;
			this.controlDataGrid.OddItemBackColor = Color.FromArgb(246, 246, 246);
			this.controlDataGrid.OwnerDraw = false;
			this.controlDataGrid.RowCount = 0;
			this.controlDataGrid.RowHeight = 18;
			this.controlDataGrid.ScrollDownWithNewItems = true;
			this.controlDataGrid.ShowColumnHeader = false;
			this.controlDataGrid.ShowFocusRectangle = true;
			this.controlDataGrid.ShowGrid = false;
			this.controlDataGrid.ShowGridInMultilineMode = false;
			this.controlDataGrid.SortColumn = null;
			this.controlDataGrid.SortOrder = SortOrder.None;
			this.controlDataGrid.UseBindingFontSelection = false;
			this.controlDataGrid.UseDoubleBuffering = true;
			this.controlDataGrid.UseLetterLookup = false;
			this.controlDataGrid.UseOddItemBackColor = true;
			this.controlDataGrid.UseSorting = true;
			this.controlDataGrid.CellDoubleClicked += new System.EventHandler<MailClient.UI.Controls.ControlDataGrid.DataGridCellClickedEventArgs>(this.controlDataGrid_CellDoubleClicked);
			this.controlDataGrid.RefreshMultilineContentPosition += new System.EventHandler<MailClient.UI.Controls.ControlDataGrid.DataGridRefreshMultilineContentPositionsEventArgs>(this.controlDataGrid_RefreshMultilineContentPosition);
			this.controlDataGrid.PreviewKeyDown += new PreviewKeyDownEventHandler(this.controlDataGrid_PreviewKeyDown);
			this.controlDataGrid.KeyPress += new KeyPressEventHandler(this.controlDataGrid_KeyPress);
			this.controlDataGrid.KeyDown += new KeyEventHandler(this.controlDataGrid_KeyDown);
			this.controlDataGrid.ItemDrag += new System.EventHandler<MailClient.UI.Controls.ControlDataGrid.DataGridItemDragEventArgs>(this.controlDataGrid_ItemDrag);
			this.controlDataGrid.CellNeedImage += new System.EventHandler<MailClient.UI.Controls.ControlDataGrid.DataGridCellNeedValueEventArgs>(this.controlDataGrid_CellNeedImage);
			// 
			// contextMenuStrip
			// 
			this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.menuItem_Context_Open,
			this.menuItem_Context_Save,
			this.toolStripSeparator1,
			this.menuItem_Context_OpenMessage,
			this.toolStripMenuItem1,
			this.menuItem_Context_SelectAll});
			this.contextMenuStrip.Name = "contextMenuStrip";
			resources.ApplyResources(this.contextMenuStrip, "contextMenuStrip");
			// 
			// menuItem_Context_Open
			// 
			this.menuItem_Context_Open.Name = "menuItem_Context_Open";
			resources.ApplyResources(this.menuItem_Context_Open, "menuItem_Context_Open");
			this.menuItem_Context_Open.Click += new System.EventHandler(this.menuItem_Context_Open_Click);
			// 
			// menuItem_Context_Save
			// 
			this.menuItem_Context_Save.Name = "menuItem_Context_Save";
			resources.ApplyResources(this.menuItem_Context_Save, "menuItem_Context_Save");
			this.menuItem_Context_Save.Click += new System.EventHandler(this.menuItem_Context_Save_Click);
			// 
			// toolStripMenuItem1
			// 
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			resources.ApplyResources(this.toolStripMenuItem1, "toolStripMenuItem1");
			// 
			// menuItem_Context_SelectAll
			// 
			this.menuItem_Context_SelectAll.Name = "menuItem_Context_SelectAll";
			resources.ApplyResources(this.menuItem_Context_SelectAll, "menuItem_Context_SelectAll");
			this.menuItem_Context_SelectAll.Click += new System.EventHandler(this.menuItem_Context_SelectAll_Click);
			// 
			// imageListIcons
			// 
			this.imageListIcons.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			resources.ApplyResources(this.imageListIcons, "imageListIcons");
			this.imageListIcons.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// controlFilter
			// 
			resources.ApplyResources(this.controlFilter, "controlFilter");
			this.controlFilter.FilterText = "";
			this.controlFilter.Name = "controlFilter";
			this.controlFilter.FilterTextChanged += new System.EventHandler(this.controlFilter_FilterTextChanged);
			this.controlFilter.CloseNeeded += new System.EventHandler(this.controlFilter_CloseNeeded);
			// 
			// timerAttachmentDetailsShow
			// 
			this.timerAttachmentDetailsShow.Interval = 500;
			// 
			// toolStripLookButtonShowOutgoing
			// 
			this.toolStripLookButtonShowOutgoing.AutoSizing = false;
			this.toolStripLookButtonShowOutgoing.BackColor = Color.Transparent;
			this.toolStripLookButtonShowOutgoing.BorderColor = SystemColors.Highlight;
			this.toolStripLookButtonShowOutgoing.CheckedBackColor = Color.Empty;
			this.toolStripLookButtonShowOutgoing.CheckOnClick = true;
			this.toolStripLookButtonShowOutgoing.DropDownContextMenu = null;
			this.toolStripLookButtonShowOutgoing.Image = Properties.Resources.arrow_outgoing;
			this.toolStripLookButtonShowOutgoing.ImageAlignment = ToolStripLookButton.Alignment.ImageBeforeText;
			this.toolStripLookButtonShowOutgoing.ImageSize = new Size(12, 12);
			resources.ApplyResources(this.toolStripLookButtonShowOutgoing, "toolStripLookButtonShowOutgoing");
			this.toolStripLookButtonShowOutgoing.Name = "toolStripLookButtonShowOutgoing";
			this.toolStripLookButtonShowOutgoing.PressedBackColor = SystemColors.Highlight;
			this.toolStripLookButtonShowOutgoing.SelectedBackColor = SystemColors.Window;
			this.toolStripLookButtonShowOutgoing.Style = ToolStripLookButton.DisplayStyle.Image;
			this.toolStripLookButtonShowOutgoing.UseSystemColors = true;
			this.toolStripLookButtonShowOutgoing.ButtonClicked += new System.EventHandler(this.toolStripLookButtonShowOutgoing_ButtonClicked);
			// 
			// toolStripLookButtonShowIncoming
			// 
			this.toolStripLookButtonShowIncoming.AutoSizing = false;
			this.toolStripLookButtonShowIncoming.BackColor = Color.Transparent;
			this.toolStripLookButtonShowIncoming.BorderColor = SystemColors.Highlight;
			this.toolStripLookButtonShowIncoming.CheckedBackColor = Color.Empty;
			this.toolStripLookButtonShowIncoming.CheckOnClick = true;
			this.toolStripLookButtonShowIncoming.DropDownContextMenu = null;
			this.toolStripLookButtonShowIncoming.Image = Properties.Resources.arrow_incoming;
			this.toolStripLookButtonShowIncoming.ImageAlignment = ToolStripLookButton.Alignment.ImageBeforeText;
			this.toolStripLookButtonShowIncoming.ImageSize = new Size(12, 12);
			resources.ApplyResources(this.toolStripLookButtonShowIncoming, "toolStripLookButtonShowIncoming");
			this.toolStripLookButtonShowIncoming.Name = "toolStripLookButtonShowIncoming";
			this.toolStripLookButtonShowIncoming.PressedBackColor = SystemColors.Highlight;
			this.toolStripLookButtonShowIncoming.SelectedBackColor = SystemColors.Window;
			this.toolStripLookButtonShowIncoming.Style = ToolStripLookButton.DisplayStyle.Image;
			this.toolStripLookButtonShowIncoming.UseSystemColors = true;
			this.toolStripLookButtonShowIncoming.ButtonClicked += new System.EventHandler(this.toolStripLookButtonShowIncoming_ButtonClicked);
			// 
			// attachmentHistory
			// 
			this.attachmentHistory.Owner = null;
			this.attachmentHistory.SortOrder = SortOrder.Ascending;
			this.attachmentHistory.SortType = History.AttachmentHistorySortType.Date;
			this.attachmentHistory.TextFilter = "";
			this.attachmentHistory.TypeFilter = History.AttachmentHistoryFilterOut.Nothing;
			this.attachmentHistory.ListUpdated += new System.EventHandler(this.attachmentHistory_ListUpdated);
			this.attachmentHistory.ListComplete += new System.EventHandler(this.attachmentHistory_ListComplete);
			this.attachmentHistory.ListEmpty += new System.EventHandler(this.attachmentHistory_ListEmpty);
			// 
			// controlToolbar
			// 
			this.controlToolbar.Controls.Add(this.toolStripLookButtonShowOutgoing);
			this.controlToolbar.Controls.Add(this.toolStripLookButtonShowIncoming);
			resources.ApplyResources(this.controlToolbar, "controlToolbar");
			this.controlToolbar.Name = "controlToolbar";
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
			// 
			// menuItem_Context_OpenMessage
			// 
			this.menuItem_Context_OpenMessage.Name = "menuItem_Context_OpenMessage";
			resources.ApplyResources(this.menuItem_Context_OpenMessage, "menuItem_Context_OpenMessage");
			this.menuItem_Context_OpenMessage.Click += new System.EventHandler(this.menuItem_Context_OpenMessage_Click);
			// 
			// ControlSidebarBoxAttachmentHistory
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.Controls.Add(this.controlDataGrid);
			this.Controls.Add(this.controlFilter);
			this.Controls.Add(this.controlWaiting);
			this.Controls.Add(this.controlToolbar);
			resources.ApplyResources(this, "$this");
			this.Name = "ControlSidebarBoxAttachmentHistory";
			this.Resize += new System.EventHandler(this.ControlSidebarBoxAttachmentHistory_Resize);
			this.contextMenuStrip.ResumeLayout(false);
			this.controlToolbar.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
