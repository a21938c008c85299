namespace MailClient.UI.Controls.ControlSidebar
{
    partial class ControlSidebarBoxCommunicationHistory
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
            communicationDetailsManager.Dispose();

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ControlSidebarBoxCommunicationHistory));
            this.controlWaiting = new MailClient.UI.Controls.ControlWaiting();
            this.controlDataGrid = new MailClient.UI.Controls.ControlDataGrid.ControlDataGrid();
            this.menuStripContext = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menuItem_Context_Open = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem_Context_SaveAs = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem_Context_Print = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem_Context_Separator1 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItem_Context_Reply = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem_Context_Forward = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem_Context_Separator2 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItem_Context_SelectAll = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem_Context_Separator3 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItem_Context_MoveToFolder = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem_Context_CopyToFolder = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem_Context_Separator4 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItem_Context_Delete = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem_Context_Separator5 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItem_Context_ShowMailHeader = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem_Context_ShowMailSource = new System.Windows.Forms.ToolStripMenuItem();
            this.controlFilter = new MailClient.UI.Controls.ControlSidebar.ControlFilter();
            this.toolStripLookButtonShowSkype = new MailClient.UI.Controls.ToolStripLookButton();
            this.toolStripLookButtonShowMails = new MailClient.UI.Controls.ToolStripLookButton();
            this.toolStripLookButtonShowIM = new MailClient.UI.Controls.ToolStripLookButton();
            this.toolStripLookButtonShowOutgoing = new MailClient.UI.Controls.ToolStripLookButton();
            this.toolStripLookButtonShowIncoming = new MailClient.UI.Controls.ToolStripLookButton();
            this.communicationHistory = new MailClient.UI.History.CommunicationHistory(this.components);
            this.controlToolbar = new MailClient.UI.Controls.ControlSidebar.ControlToolbar();
            this.menuStripContext.SuspendLayout();
            this.controlToolbar.SuspendLayout();
            this.SuspendLayout();
            // 
            // controlWaiting
            // 
            this.controlWaiting.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.controlWaiting, "controlWaiting");
            this.controlWaiting.ImageAlignment = MailClient.UI.Controls.ControlWaiting.ImageAlignmentType.Center;
            this.controlWaiting.Name = "controlWaiting";
            // 
            // controlDataGrid
            // 
            this.controlDataGrid.AllowDrop = true;
            this.controlDataGrid.AutoHeight = false;
            this.controlDataGrid.AutomaticallyResizeColumnsToFit = true;
            this.controlDataGrid.BackColor = System.Drawing.SystemColors.Window;
            this.controlDataGrid.BindingFontSelectionProperty = null;
            this.controlDataGrid.CacheVisibleItems = true;
            this.controlDataGrid.CellSpacing = new System.Windows.Forms.Padding(4, 1, 4, 1);
            this.controlDataGrid.ColumnHeaderContextMenuStrip = null;
            this.controlDataGrid.ColumnHeaderHeight = 20;
            this.controlDataGrid.ColumnHeaderSpacing = new System.Windows.Forms.Padding(4, 1, 4, 1);
            this.controlDataGrid.ContextMenuStrip = this.menuStripContext;
            resources.ApplyResources(this.controlDataGrid, "controlDataGrid");
            this.controlDataGrid.Editable = false;
            this.controlDataGrid.FocusedIndex = -1;
            this.controlDataGrid.FocusedItem = null;
            this.controlDataGrid.FullRowSelect = false;
            this.controlDataGrid.HideSelection = false;
            this.controlDataGrid.HighlightedFontStyle = System.Drawing.FontStyle.Bold;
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
            this.controlDataGrid.OddItemBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(246)))), ((int)(((byte)(246)))));
            this.controlDataGrid.OwnerDraw = false;
            this.controlDataGrid.RowCount = 0;
            this.controlDataGrid.RowHeight = 21;
            this.controlDataGrid.ScrollDownWithNewItems = true;
            this.controlDataGrid.ShowColumnHeader = false;
            this.controlDataGrid.ShowFocusRectangle = true;
            this.controlDataGrid.ShowGrid = false;
            this.controlDataGrid.ShowGridInMultilineMode = false;
            this.controlDataGrid.SortColumn = null;
            this.controlDataGrid.SortOrder = System.Windows.Forms.SortOrder.None;
            this.controlDataGrid.UseBindingFontSelection = false;
            this.controlDataGrid.UseDoubleBuffering = true;
            this.controlDataGrid.UseLetterLookup = false;
            this.controlDataGrid.UseOddItemBackColor = true;
            this.controlDataGrid.UseSorting = true;
            this.controlDataGrid.CellDoubleClicked += new System.EventHandler<MailClient.UI.Controls.ControlDataGrid.DataGridCellClickedEventArgs>(this.controlDataGrid_CellDoubleClicked);
            this.controlDataGrid.Load += new System.EventHandler(this.controlDataGrid_Load);
            this.controlDataGrid.RefreshMultilineContentPosition += new System.EventHandler<MailClient.UI.Controls.ControlDataGrid.DataGridRefreshMultilineContentPositionsEventArgs>(this.controlDataGrid_RefreshMultilineContentPosition);
            this.controlDataGrid.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.controlDataGrid_PreviewKeyDown);
            this.controlDataGrid.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.controlDataGrid_KeyPress);
            this.controlDataGrid.KeyDown += new System.Windows.Forms.KeyEventHandler(this.controlDataGrid_KeyDown);
            this.controlDataGrid.ItemDrag += new System.EventHandler<MailClient.UI.Controls.ControlDataGrid.DataGridItemDragEventArgs>(this.controlDataGrid_ItemDrag);
            // 
            // menuStripContext
            // 
            this.menuStripContext.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItem_Context_Open,
            this.menuItem_Context_SaveAs,
            this.menuItem_Context_Print,
            this.menuItem_Context_Separator1,
            this.menuItem_Context_Reply,
            this.menuItem_Context_Forward,
            this.menuItem_Context_Separator2,
            this.menuItem_Context_SelectAll,
            this.menuItem_Context_Separator3,
            this.menuItem_Context_MoveToFolder,
            this.menuItem_Context_CopyToFolder,
            this.menuItem_Context_Separator4,
            this.menuItem_Context_Delete,
            this.menuItem_Context_Separator5,
            this.menuItem_Context_ShowMailHeader,
            this.menuItem_Context_ShowMailSource});
            this.menuStripContext.Name = "contextMenuMessages";
            resources.ApplyResources(this.menuStripContext, "menuStripContext");
            this.menuStripContext.Opening += new System.ComponentModel.CancelEventHandler(this.menuStripContext_Opening);
            // 
            // menuItem_Context_Open
            // 
            this.menuItem_Context_Open.Name = "menuItem_Context_Open";
            resources.ApplyResources(this.menuItem_Context_Open, "menuItem_Context_Open");
            this.menuItem_Context_Open.Click += new System.EventHandler(this.menuItem_Context_Open_Click);
            // 
            // menuItem_Context_SaveAs
            // 
            this.menuItem_Context_SaveAs.Name = "menuItem_Context_SaveAs";
            resources.ApplyResources(this.menuItem_Context_SaveAs, "menuItem_Context_SaveAs");
            this.menuItem_Context_SaveAs.Click += new System.EventHandler(this.menuItem_Context_SaveAs_Click);
            // 
            // menuItem_Context_Print
            // 
            this.menuItem_Context_Print.Name = "menuItem_Context_Print";
            resources.ApplyResources(this.menuItem_Context_Print, "menuItem_Context_Print");
            this.menuItem_Context_Print.Click += new System.EventHandler(this.menuItem_Context_Print_Click);
            // 
            // menuItem_Context_Separator1
            // 
            this.menuItem_Context_Separator1.Name = "menuItem_Context_Separator1";
            resources.ApplyResources(this.menuItem_Context_Separator1, "menuItem_Context_Separator1");
            // 
            // menuItem_Context_Reply
            // 
            this.menuItem_Context_Reply.Name = "menuItem_Context_Reply";
            resources.ApplyResources(this.menuItem_Context_Reply, "menuItem_Context_Reply");
            this.menuItem_Context_Reply.Click += new System.EventHandler(this.menuItem_Context_Reply_Click);
            // 
            // menuItem_Context_Forward
            // 
            this.menuItem_Context_Forward.Name = "menuItem_Context_Forward";
            resources.ApplyResources(this.menuItem_Context_Forward, "menuItem_Context_Forward");
            this.menuItem_Context_Forward.Click += new System.EventHandler(this.menuItem_Context_Forward_Click);
            // 
            // menuItem_Context_Separator2
            // 
            this.menuItem_Context_Separator2.Name = "menuItem_Context_Separator2";
            resources.ApplyResources(this.menuItem_Context_Separator2, "menuItem_Context_Separator2");
            // 
            // menuItem_Context_SelectAll
            // 
            this.menuItem_Context_SelectAll.Name = "menuItem_Context_SelectAll";
            resources.ApplyResources(this.menuItem_Context_SelectAll, "menuItem_Context_SelectAll");
            this.menuItem_Context_SelectAll.Click += new System.EventHandler(this.menuItem_Context_SelectAll_Click);
            // 
            // menuItem_Context_Separator3
            // 
            this.menuItem_Context_Separator3.Name = "menuItem_Context_Separator3";
            resources.ApplyResources(this.menuItem_Context_Separator3, "menuItem_Context_Separator3");
            // 
            // menuItem_Context_MoveToFolder
            // 
            this.menuItem_Context_MoveToFolder.Name = "menuItem_Context_MoveToFolder";
            resources.ApplyResources(this.menuItem_Context_MoveToFolder, "menuItem_Context_MoveToFolder");
            this.menuItem_Context_MoveToFolder.Click += new System.EventHandler(this.menuItem_Context_MoveToFolder_Click);
            // 
            // menuItem_Context_CopyToFolder
            // 
            this.menuItem_Context_CopyToFolder.Name = "menuItem_Context_CopyToFolder";
            resources.ApplyResources(this.menuItem_Context_CopyToFolder, "menuItem_Context_CopyToFolder");
            this.menuItem_Context_CopyToFolder.Click += new System.EventHandler(this.menuItem_Context_CopyToFolder_Click);
            // 
            // menuItem_Context_Separator4
            // 
            this.menuItem_Context_Separator4.Name = "menuItem_Context_Separator4";
            resources.ApplyResources(this.menuItem_Context_Separator4, "menuItem_Context_Separator4");
            // 
            // menuItem_Context_Delete
            // 
            this.menuItem_Context_Delete.Name = "menuItem_Context_Delete";
            resources.ApplyResources(this.menuItem_Context_Delete, "menuItem_Context_Delete");
            this.menuItem_Context_Delete.Click += new System.EventHandler(this.menuItem_Context_Delete_Click);
            // 
            // menuItem_Context_Separator5
            // 
            this.menuItem_Context_Separator5.Name = "menuItem_Context_Separator5";
            resources.ApplyResources(this.menuItem_Context_Separator5, "menuItem_Context_Separator5");
            // 
            // menuItem_Context_ShowMailHeader
            // 
            this.menuItem_Context_ShowMailHeader.Name = "menuItem_Context_ShowMailHeader";
            resources.ApplyResources(this.menuItem_Context_ShowMailHeader, "menuItem_Context_ShowMailHeader");
            this.menuItem_Context_ShowMailHeader.Click += new System.EventHandler(this.menuItem_Context_ShowMailHeader_Click);
            // 
            // menuItem_Context_ShowMailSource
            // 
            this.menuItem_Context_ShowMailSource.Name = "menuItem_Context_ShowMailSource";
            resources.ApplyResources(this.menuItem_Context_ShowMailSource, "menuItem_Context_ShowMailSource");
            this.menuItem_Context_ShowMailSource.Click += new System.EventHandler(this.menuItem_Context_ShowMailSource_Click);
            // 
            // controlFilter
            // 
            resources.ApplyResources(this.controlFilter, "controlFilter");
            this.controlFilter.FilterText = "";
            this.controlFilter.Name = "controlFilter";
            this.controlFilter.FilterTextChanged += new System.EventHandler(this.controlFilter_FilterTextChanged);
            this.controlFilter.CloseNeeded += new System.EventHandler(this.controlFilter_CloseNeeded);
            // 
            // toolStripLookButtonShowSkype
            // 
            this.toolStripLookButtonShowSkype.AutoSizing = false;
            this.toolStripLookButtonShowSkype.BackColor = System.Drawing.Color.Transparent;
            this.toolStripLookButtonShowSkype.BorderColor = System.Drawing.SystemColors.Highlight;
            this.toolStripLookButtonShowSkype.CheckedBackColor = System.Drawing.Color.Empty;
            this.toolStripLookButtonShowSkype.CheckOnClick = true;
            this.toolStripLookButtonShowSkype.DropDownContextMenu = null;
            this.toolStripLookButtonShowSkype.Image = global::MailClient.Properties.Resources.skype_icon;
            this.toolStripLookButtonShowSkype.ImageAlignment = MailClient.UI.Controls.ToolStripLookButton.Alignment.ImageBeforeText;
            this.toolStripLookButtonShowSkype.ImageSize = new System.Drawing.Size(12, 12);
            resources.ApplyResources(this.toolStripLookButtonShowSkype, "toolStripLookButtonShowSkype");
            this.toolStripLookButtonShowSkype.Name = "toolStripLookButtonShowSkype";
            this.toolStripLookButtonShowSkype.PressedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(153)))), ((int)(((byte)(204)))), ((int)(((byte)(255)))));
            this.toolStripLookButtonShowSkype.SelectedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(194)))), ((int)(((byte)(224)))), ((int)(((byte)(255)))));
            this.toolStripLookButtonShowSkype.Style = MailClient.UI.Controls.ToolStripLookButton.DisplayStyle.Image;
            this.toolStripLookButtonShowSkype.UseSystemColors = true;
            this.toolStripLookButtonShowSkype.ButtonClicked += new System.EventHandler(this.toolStripLookButtonShowSkype_ButtonClicked);
            // 
            // toolStripLookButtonShowMails
            // 
            this.toolStripLookButtonShowMails.AutoSizing = false;
            this.toolStripLookButtonShowMails.BackColor = System.Drawing.Color.Transparent;
            this.toolStripLookButtonShowMails.BorderColor = System.Drawing.SystemColors.Highlight;
            this.toolStripLookButtonShowMails.CheckedBackColor = System.Drawing.Color.Empty;
            this.toolStripLookButtonShowMails.CheckOnClick = true;
            this.toolStripLookButtonShowMails.DropDownContextMenu = null;
            this.toolStripLookButtonShowMails.Image = global::MailClient.Properties.Resources.read_mail_small;
            this.toolStripLookButtonShowMails.ImageAlignment = MailClient.UI.Controls.ToolStripLookButton.Alignment.ImageBeforeText;
            this.toolStripLookButtonShowMails.ImageSize = new System.Drawing.Size(12, 12);
            resources.ApplyResources(this.toolStripLookButtonShowMails, "toolStripLookButtonShowMails");
            this.toolStripLookButtonShowMails.Name = "toolStripLookButtonShowMails";
            this.toolStripLookButtonShowMails.PressedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(153)))), ((int)(((byte)(204)))), ((int)(((byte)(255)))));
            this.toolStripLookButtonShowMails.SelectedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(194)))), ((int)(((byte)(224)))), ((int)(((byte)(255)))));
            this.toolStripLookButtonShowMails.Style = MailClient.UI.Controls.ToolStripLookButton.DisplayStyle.Image;
            this.toolStripLookButtonShowMails.UseSystemColors = true;
            this.toolStripLookButtonShowMails.ButtonClicked += new System.EventHandler(this.toolStripLookButtonShowMails_ButtonClicked);
            // 
            // toolStripLookButtonShowIM
            // 
            this.toolStripLookButtonShowIM.AutoSizing = false;
            this.toolStripLookButtonShowIM.BackColor = System.Drawing.Color.Transparent;
            this.toolStripLookButtonShowIM.BorderColor = System.Drawing.SystemColors.Highlight;
            this.toolStripLookButtonShowIM.CheckedBackColor = System.Drawing.Color.Empty;
            this.toolStripLookButtonShowIM.CheckOnClick = true;
            this.toolStripLookButtonShowIM.DropDownContextMenu = null;
            this.toolStripLookButtonShowIM.Image = ((System.Drawing.Image)(resources.GetObject("toolStripLookButtonShowIM.Image")));
            this.toolStripLookButtonShowIM.ImageAlignment = MailClient.UI.Controls.ToolStripLookButton.Alignment.ImageBeforeText;
            this.toolStripLookButtonShowIM.ImageSize = new System.Drawing.Size(12, 12);
            resources.ApplyResources(this.toolStripLookButtonShowIM, "toolStripLookButtonShowIM");
            this.toolStripLookButtonShowIM.Name = "toolStripLookButtonShowIM";
            this.toolStripLookButtonShowIM.PressedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(153)))), ((int)(((byte)(204)))), ((int)(((byte)(255)))));
            this.toolStripLookButtonShowIM.SelectedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(194)))), ((int)(((byte)(224)))), ((int)(((byte)(255)))));
            this.toolStripLookButtonShowIM.Style = MailClient.UI.Controls.ToolStripLookButton.DisplayStyle.Image;
            this.toolStripLookButtonShowIM.UseSystemColors = true;
            this.toolStripLookButtonShowIM.ButtonClicked += new System.EventHandler(this.toolStripLookButtonShowIM_ButtonClicked);
            // 
            // toolStripLookButtonShowOutgoing
            // 
            this.toolStripLookButtonShowOutgoing.AutoSizing = false;
            this.toolStripLookButtonShowOutgoing.BackColor = System.Drawing.Color.Transparent;
            this.toolStripLookButtonShowOutgoing.BorderColor = System.Drawing.SystemColors.Highlight;
            this.toolStripLookButtonShowOutgoing.CheckedBackColor = System.Drawing.Color.Empty;
            this.toolStripLookButtonShowOutgoing.CheckOnClick = true;
            this.toolStripLookButtonShowOutgoing.DropDownContextMenu = null;
            this.toolStripLookButtonShowOutgoing.Image = global::MailClient.Properties.Resources.arrow_outgoing;
            this.toolStripLookButtonShowOutgoing.ImageAlignment = MailClient.UI.Controls.ToolStripLookButton.Alignment.ImageBeforeText;
            this.toolStripLookButtonShowOutgoing.ImageSize = new System.Drawing.Size(12, 12);
            resources.ApplyResources(this.toolStripLookButtonShowOutgoing, "toolStripLookButtonShowOutgoing");
            this.toolStripLookButtonShowOutgoing.Name = "toolStripLookButtonShowOutgoing";
            this.toolStripLookButtonShowOutgoing.PressedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(153)))), ((int)(((byte)(204)))), ((int)(((byte)(255)))));
            this.toolStripLookButtonShowOutgoing.SelectedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(194)))), ((int)(((byte)(224)))), ((int)(((byte)(255)))));
            this.toolStripLookButtonShowOutgoing.Style = MailClient.UI.Controls.ToolStripLookButton.DisplayStyle.Image;
            this.toolStripLookButtonShowOutgoing.UseSystemColors = true;
            this.toolStripLookButtonShowOutgoing.ButtonClicked += new System.EventHandler(this.toolStripLookButtonShowOutgoing_ButtonClicked);
            // 
            // toolStripLookButtonShowIncoming
            // 
            this.toolStripLookButtonShowIncoming.AutoSizing = false;
            this.toolStripLookButtonShowIncoming.BackColor = System.Drawing.Color.Transparent;
            this.toolStripLookButtonShowIncoming.BorderColor = System.Drawing.SystemColors.Highlight;
            this.toolStripLookButtonShowIncoming.CheckedBackColor = System.Drawing.Color.Empty;
            this.toolStripLookButtonShowIncoming.CheckOnClick = true;
            this.toolStripLookButtonShowIncoming.DropDownContextMenu = null;
            this.toolStripLookButtonShowIncoming.Image = global::MailClient.Properties.Resources.arrow_incoming;
            this.toolStripLookButtonShowIncoming.ImageAlignment = MailClient.UI.Controls.ToolStripLookButton.Alignment.ImageBeforeText;
            this.toolStripLookButtonShowIncoming.ImageSize = new System.Drawing.Size(12, 12);
            resources.ApplyResources(this.toolStripLookButtonShowIncoming, "toolStripLookButtonShowIncoming");
            this.toolStripLookButtonShowIncoming.Name = "toolStripLookButtonShowIncoming";
            this.toolStripLookButtonShowIncoming.PressedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(153)))), ((int)(((byte)(204)))), ((int)(((byte)(255)))));
            this.toolStripLookButtonShowIncoming.SelectedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(194)))), ((int)(((byte)(224)))), ((int)(((byte)(255)))));
            this.toolStripLookButtonShowIncoming.Style = MailClient.UI.Controls.ToolStripLookButton.DisplayStyle.Image;
            this.toolStripLookButtonShowIncoming.UseSystemColors = true;
            this.toolStripLookButtonShowIncoming.ButtonClicked += new System.EventHandler(this.toolStripLookButtonShowIncoming_ButtonClicked);
            // 
            // communicationHistory
            //             
            this.communicationHistory.Owner = null;
            this.communicationHistory.TextFilter = "";
            this.communicationHistory.TypeFilter = MailClient.UI.History.CommunicationHistoryFilterOut.Nothing;
            this.communicationHistory.ListUpdated += new System.EventHandler(this.communicationHistory_ListUpdated);
            this.communicationHistory.ListComplete += new System.EventHandler(this.communicationHistory_ListComplete);
            this.communicationHistory.ListEmpty += new System.EventHandler(this.communicationHistory_ListEmpty);
            // 
            // controlToolbar
            // 
            this.controlToolbar.Controls.Add(this.toolStripLookButtonShowMails);
            this.controlToolbar.Controls.Add(this.toolStripLookButtonShowSkype);
            this.controlToolbar.Controls.Add(this.toolStripLookButtonShowIncoming);
            this.controlToolbar.Controls.Add(this.toolStripLookButtonShowOutgoing);
            this.controlToolbar.Controls.Add(this.toolStripLookButtonShowIM);
            resources.ApplyResources(this.controlToolbar, "controlToolbar");
            this.controlToolbar.Name = "controlToolbar";
            // 
            // ControlSidebarBoxCommunicationHistory
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.controlDataGrid);
            this.Controls.Add(this.controlFilter);
            this.Controls.Add(this.controlWaiting);
            this.Controls.Add(this.controlToolbar);
            resources.ApplyResources(this, "$this");
            this.Name = "ControlSidebarBoxCommunicationHistory";
            this.Resize += new System.EventHandler(this.ControlSidebarBoxCommunicationHistory_Resize);
            this.menuStripContext.ResumeLayout(false);
            this.controlToolbar.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private ControlToolbar controlToolbar;
        private MailClient.UI.Controls.ControlWaiting controlWaiting;
        private MailClient.UI.Controls.ControlDataGrid.ControlDataGrid controlDataGrid;
        private ControlFilter controlFilter;
        private System.Windows.Forms.ContextMenuStrip menuStripContext;
        private System.Windows.Forms.ToolStripMenuItem menuItem_Context_Open;
        private System.Windows.Forms.ToolStripMenuItem menuItem_Context_SaveAs;
        private System.Windows.Forms.ToolStripMenuItem menuItem_Context_Print;
        private System.Windows.Forms.ToolStripSeparator menuItem_Context_Separator1;
        private System.Windows.Forms.ToolStripMenuItem menuItem_Context_Reply;
        private System.Windows.Forms.ToolStripMenuItem menuItem_Context_Forward;
        private System.Windows.Forms.ToolStripSeparator menuItem_Context_Separator2;
        private System.Windows.Forms.ToolStripMenuItem menuItem_Context_MoveToFolder;
        private System.Windows.Forms.ToolStripMenuItem menuItem_Context_CopyToFolder;
        private System.Windows.Forms.ToolStripMenuItem menuItem_Context_Delete;
        private System.Windows.Forms.ToolStripSeparator menuItem_Context_Separator5;
        private System.Windows.Forms.ToolStripMenuItem menuItem_Context_ShowMailHeader;
        private System.Windows.Forms.ToolStripMenuItem menuItem_Context_ShowMailSource;
        private System.Windows.Forms.ToolStripSeparator menuItem_Context_Separator4;
        private MailClient.UI.Controls.ToolStripLookButton toolStripLookButtonShowOutgoing;
        private MailClient.UI.Controls.ToolStripLookButton toolStripLookButtonShowIncoming;
        private MailClient.UI.Controls.ToolStripLookButton toolStripLookButtonShowSkype;
        private MailClient.UI.Controls.ToolStripLookButton toolStripLookButtonShowMails;
        private MailClient.UI.Controls.ToolStripLookButton toolStripLookButtonShowIM;
        private System.Windows.Forms.ToolStripSeparator menuItem_Context_Separator3;
        private System.Windows.Forms.ToolStripMenuItem menuItem_Context_SelectAll;
        private MailClient.UI.History.CommunicationHistory communicationHistory;
    }
}
