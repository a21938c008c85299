namespace MailClient.UI.Controls.ControlSidebar
{
    partial class ControlSidebarBoxContacts
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ControlSidebarBoxContacts));
            this.controlToolbar = new MailClient.UI.Controls.ControlSidebar.ControlToolbar();
            this.toolStripLookButtonAddContact = new MailClient.UI.Controls.ToolStripLookButton();
            this.toolStripLookButtonSorting = new MailClient.UI.Controls.ToolStripLookButton();
            this.toolStripLookButtonShowOffline = new MailClient.UI.Controls.ToolStripLookButton();
            this.comboSelectFolder = new MailClient.UI.Controls.ComboSelectFolder();
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.timerContactDetails = new System.Windows.Forms.Timer(this.components);
			this.controlContactRoster = new MailClient.UI.Controls.ControlContactRoster();
			this.controlFilter = new MailClient.UI.Controls.ControlSidebar.ControlFilter();
            this.controlToolbar.SuspendLayout();
            this.SuspendLayout();
            // 
            // controlToolbar
            // 
            this.controlToolbar.Controls.Add(this.toolStripLookButtonAddContact);
            this.controlToolbar.Controls.Add(this.toolStripLookButtonSorting);
            this.controlToolbar.Controls.Add(this.toolStripLookButtonShowOffline);
            resources.ApplyResources(this.controlToolbar, "controlToolbar");
            this.controlToolbar.Name = "controlToolbar";
            // 
            // toolStripLookButtonAddContact
            //
            this.toolStripLookButtonAddContact.AutoSizing = false;
            this.toolStripLookButtonAddContact.BackColor = System.Drawing.Color.Transparent;
            this.toolStripLookButtonAddContact.BorderColor = System.Drawing.SystemColors.Highlight;
            this.toolStripLookButtonAddContact.CheckedBackColor = System.Drawing.Color.Empty;
            this.toolStripLookButtonAddContact.DropDownContextMenu = null;
            this.toolStripLookButtonAddContact.Image = ((System.Drawing.Image)(resources.GetObject("toolStripLookButtonAddContact.Image")));
            this.toolStripLookButtonAddContact.ImageAlignment = MailClient.UI.Controls.ToolStripLookButton.Alignment.ImageBeforeText;
            this.toolStripLookButtonAddContact.ImageSize = new System.Drawing.Size(12, 12);
            resources.ApplyResources(this.toolStripLookButtonAddContact, "toolStripLookButtonAddContact");
            this.toolStripLookButtonAddContact.Name = "toolStripLookButtonAddContact";
            this.toolStripLookButtonAddContact.PressedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(153)))), ((int)(((byte)(204)))), ((int)(((byte)(255)))));
            this.toolStripLookButtonAddContact.SelectedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(194)))), ((int)(((byte)(224)))), ((int)(((byte)(255)))));
            this.toolStripLookButtonAddContact.Style = MailClient.UI.Controls.ToolStripLookButton.DisplayStyle.Image;
            this.toolStripLookButtonAddContact.UseSystemColors = true;
            this.toolStripLookButtonAddContact.ButtonClicked += new System.EventHandler(this.toolStripLookButtonAddContact_ButtonClicked);
            // 
            // toolStripLookButtonSorting
            // 
            this.toolStripLookButtonSorting.AutoSizing = false;
            this.toolStripLookButtonSorting.BackColor = System.Drawing.Color.Transparent;
            this.toolStripLookButtonSorting.BorderColor = System.Drawing.SystemColors.Highlight;
            this.toolStripLookButtonSorting.CheckedBackColor = System.Drawing.Color.Empty;
            this.toolStripLookButtonSorting.CheckOnClick = true;
            this.toolStripLookButtonSorting.DropDownContextMenu = null;
            this.toolStripLookButtonSorting.Image = ((System.Drawing.Image)(resources.GetObject("toolStripLookButtonSorting.Image")));
            this.toolStripLookButtonSorting.ImageAlignment = MailClient.UI.Controls.ToolStripLookButton.Alignment.ImageBeforeText;
            this.toolStripLookButtonSorting.ImageSize = new System.Drawing.Size(12, 12);
            resources.ApplyResources(this.toolStripLookButtonSorting, "toolStripLookButtonSorting");
            this.toolStripLookButtonSorting.Name = "toolStripLookButtonSorting";
            this.toolStripLookButtonSorting.PressedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(153)))), ((int)(((byte)(204)))), ((int)(((byte)(255)))));
            this.toolStripLookButtonSorting.SelectedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(194)))), ((int)(((byte)(224)))), ((int)(((byte)(255)))));
            this.toolStripLookButtonSorting.Style = MailClient.UI.Controls.ToolStripLookButton.DisplayStyle.Image;
            this.toolStripLookButtonSorting.UseSystemColors = true;
            this.toolStripLookButtonSorting.ButtonClicked += new System.EventHandler(this.toolStripLookButtonSorting_ButtonClicked);
            // 
            // toolStripLookButtonShowOffline
            // 
            this.toolStripLookButtonShowOffline.AutoSizing = false;
            this.toolStripLookButtonShowOffline.BackColor = System.Drawing.Color.Transparent;
            this.toolStripLookButtonShowOffline.BorderColor = System.Drawing.SystemColors.Highlight;
            this.toolStripLookButtonShowOffline.CheckedBackColor = System.Drawing.Color.Empty;
            this.toolStripLookButtonShowOffline.CheckOnClick = true;
            this.toolStripLookButtonShowOffline.DropDownContextMenu = null;
            this.toolStripLookButtonShowOffline.Image = ((System.Drawing.Image)(resources.GetObject("toolStripLookButtonShowOffline.Image")));
            this.toolStripLookButtonShowOffline.ImageAlignment = MailClient.UI.Controls.ToolStripLookButton.Alignment.ImageBeforeText;
            this.toolStripLookButtonShowOffline.ImageSize = new System.Drawing.Size(12, 12);
            resources.ApplyResources(this.toolStripLookButtonShowOffline, "toolStripLookButtonShowOffline");
            this.toolStripLookButtonShowOffline.Name = "toolStripLookButtonShowOffline";
            this.toolStripLookButtonShowOffline.PressedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(153)))), ((int)(((byte)(204)))), ((int)(((byte)(255)))));
            this.toolStripLookButtonShowOffline.SelectedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(194)))), ((int)(((byte)(224)))), ((int)(((byte)(255)))));
            this.toolStripLookButtonShowOffline.Style = MailClient.UI.Controls.ToolStripLookButton.DisplayStyle.Image;
            this.toolStripLookButtonShowOffline.UseSystemColors = true;
            this.toolStripLookButtonShowOffline.ButtonClicked += new System.EventHandler(this.toolStripLookButtonShowOffline_ButtonClicked);
            // 
            // comboSelectFolder
            // 
            this.comboSelectFolder.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(this.comboSelectFolder, "comboSelectFolder");
            this.comboSelectFolder.Name = "comboSelectFolder";
            this.comboSelectFolder.SelectedFolder = null;
            this.comboSelectFolder.ShowAllItemFolders = true;
            this.comboSelectFolder.ShowIMFolders = true;
            this.comboSelectFolder.SelectedFolderChanged += new System.EventHandler<System.EventArgs>(this.comboSelectFolder_SelectedFolderChanged);
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "group.png");
            // 
            // timerContactDetails
            // 
            this.timerContactDetails.Interval = 500;
            // 
            // controlContactRoster
            // 
            this.controlContactRoster.AllowDrop = true;
            this.controlContactRoster.Cursor = System.Windows.Forms.Cursors.Default;
            resources.ApplyResources(this.controlContactRoster, "controlContactRoster");
            this.controlContactRoster.Name = "controlContactRoster";
            this.controlContactRoster.FocusedContactChanged += new System.EventHandler(this.controlContactRoster_FocusedContactChanged);
			this.controlContactRoster.ShowOnlineChanged += new System.EventHandler(this.controlContactRoster_ShowOnlineChanged);
			this.controlContactRoster.SortingChanged += new System.EventHandler(this.controlContactRoster_SortingChanged);
			this.controlContactRoster.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.controlContactRoster_KeyPress);
            // 
            // controlFilter
            // 
            resources.ApplyResources(this.controlFilter, "controlFilter");
            this.controlFilter.FilterText = "";
            this.controlFilter.Name = "controlFilter";
            this.controlFilter.FilterTextChanged += new System.EventHandler(this.controlFilter_FilterTextChanged);
            this.controlFilter.CloseNeeded += new System.EventHandler(this.controlFilter_CloseNeeded);
            // 
            // ControlSidebarBoxContacts
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.controlContactRoster);
            this.Controls.Add(this.controlFilter);
            this.Controls.Add(this.controlToolbar);
            this.Controls.Add(this.comboSelectFolder);
            this.MinimumHeight = 85;
            this.Name = "ControlSidebarBoxContacts";
            this.controlToolbar.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private ControlToolbar controlToolbar;
        private System.Windows.Forms.ImageList imageList;
        private System.Windows.Forms.Timer timerContactDetails;
        private ControlContactRoster controlContactRoster;
        private ControlFilter controlFilter;
		private ToolStripLookButton toolStripLookButtonShowOffline;
		private ToolStripLookButton toolStripLookButtonAddContact;
		private ToolStripLookButton toolStripLookButtonSorting;
        private ComboSelectFolder comboSelectFolder;
    }
}
