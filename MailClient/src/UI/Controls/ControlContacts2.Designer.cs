using System;
using System.ComponentModel;
using MailClient.UI.Controls.Calendar;

namespace MailClient.UI.Controls {
	public partial class ControlContacts2 {
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ControlContacts2));
			this.menuContext = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.menuItem_Context_Open = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.menuItem_Context_SendMail = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem_Context_NewContact = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem_Context_CommunicationHistory = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem_Context_AttachmentHistory = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem_Context_DeleteContact = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.menuItem_Context_SortContacts = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem_Context_SortContacts_Alphabetically = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem_Context_SortContacts_ByOnlineStatus = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.menuItem_Context_FindAddressInGoogleMaps = new System.Windows.Forms.ToolStripMenuItem();
			this.buttonClose = new System.Windows.Forms.Button();
			this.labelFilter = new System.Windows.Forms.Label();
			this.textFilter = new System.Windows.Forms.TextBox();
			this.panelFilter = new System.Windows.Forms.TableLayoutPanel();
			this.vScrollBar = new UnselectableScrollbar();
			this.menuContext.SuspendLayout();
			this.panelFilter.SuspendLayout();
			this.SuspendLayout();
			// 
			// menuContext
			// 
			this.menuContext.AllowMerge = false;
			this.menuContext.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItem_Context_Open,
            this.toolStripSeparator2,
            this.menuItem_Context_SendMail,
            this.menuItem_Context_NewContact,
            this.menuItem_Context_CommunicationHistory,
            this.menuItem_Context_AttachmentHistory,
            this.menuItem_Context_DeleteContact,
            this.toolStripSeparator1,
            this.menuItem_Context_SortContacts,
            this.toolStripSeparator3,
            this.menuItem_Context_FindAddressInGoogleMaps});
			this.menuContext.Name = "contextMenu";
			resources.ApplyResources(this.menuContext, "menuContext");
			this.menuContext.Opening += new System.ComponentModel.CancelEventHandler(this.menuContext_Opening);
			// 
			// menuItem_Context_Open
			// 
			this.menuItem_Context_Open.Name = "menuItem_Context_Open";
			resources.ApplyResources(this.menuItem_Context_Open, "menuItem_Context_Open");
			this.menuItem_Context_Open.Click += new System.EventHandler(this.menuItem_Context_Open_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
			// 
			// menuItem_Context_SendMail
			// 
			this.menuItem_Context_SendMail.Name = "menuItem_Context_SendMail";
			resources.ApplyResources(this.menuItem_Context_SendMail, "menuItem_Context_SendMail");
			this.menuItem_Context_SendMail.Click += new System.EventHandler(this.menuItem_Context_SendMail_Click);
			// 
			// menuItem_Context_NewContact
			// 
			this.menuItem_Context_NewContact.Name = "menuItem_Context_NewContact";
			resources.ApplyResources(this.menuItem_Context_NewContact, "menuItem_Context_NewContact");
			this.menuItem_Context_NewContact.Click += new System.EventHandler(this.menuItem_Context_NewContact_Click);
			// 
			// menuItem_Context_CommunicationHistory
			// 
			this.menuItem_Context_CommunicationHistory.Name = "menuItem_Context_CommunicationHistory";
			resources.ApplyResources(this.menuItem_Context_CommunicationHistory, "menuItem_Context_CommunicationHistory");
			this.menuItem_Context_CommunicationHistory.Click += new System.EventHandler(this.menuItem_Context_CommunicationHistory_Click);
			// 
			// menuItem_Context_AttachmentHistory
			// 
			this.menuItem_Context_AttachmentHistory.Name = "menuItem_Context_AttachmentHistory";
			resources.ApplyResources(this.menuItem_Context_AttachmentHistory, "menuItem_Context_AttachmentHistory");
			this.menuItem_Context_AttachmentHistory.Click += new System.EventHandler(this.menuItem_Context_AttachmentHistory_Click);
			// 
			// menuItem_Context_DeleteContact
			// 
			this.menuItem_Context_DeleteContact.Name = "menuItem_Context_DeleteContact";
			resources.ApplyResources(this.menuItem_Context_DeleteContact, "menuItem_Context_DeleteContact");
			this.menuItem_Context_DeleteContact.Click += new System.EventHandler(this.menuItem_Context_DeleteContact_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
			// 
			// menuItem_Context_SortContacts
			// 
			this.menuItem_Context_SortContacts.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItem_Context_SortContacts_Alphabetically,
            this.menuItem_Context_SortContacts_ByOnlineStatus});
			this.menuItem_Context_SortContacts.Name = "menuItem_Context_SortContacts";
			resources.ApplyResources(this.menuItem_Context_SortContacts, "menuItem_Context_SortContacts");
			// 
			// menuItem_Context_SortContacts_Alphabetically
			// 
			this.menuItem_Context_SortContacts_Alphabetically.Name = "menuItem_Context_SortContacts_Alphabetically";
			resources.ApplyResources(this.menuItem_Context_SortContacts_Alphabetically, "menuItem_Context_SortContacts_Alphabetically");
			this.menuItem_Context_SortContacts_Alphabetically.Click += new System.EventHandler(this.menuItem_Context_SortContacts_Alphabetically_Click);
			// 
			// menuItem_Context_SortContacts_ByOnlineStatus
			// 
			this.menuItem_Context_SortContacts_ByOnlineStatus.Name = "menuItem_Context_SortContacts_ByOnlineStatus";
			resources.ApplyResources(this.menuItem_Context_SortContacts_ByOnlineStatus, "menuItem_Context_SortContacts_ByOnlineStatus");
			this.menuItem_Context_SortContacts_ByOnlineStatus.Click += new System.EventHandler(this.menuItem_Context_SortContacts_ByOnlineStatus_Click);
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
			// 
			// menuItem_Context_FindAddressInGoogleMaps
			// 
			this.menuItem_Context_FindAddressInGoogleMaps.Name = "menuItem_Context_FindAddressInGoogleMaps";
			resources.ApplyResources(this.menuItem_Context_FindAddressInGoogleMaps, "menuItem_Context_FindAddressInGoogleMaps");
			this.menuItem_Context_FindAddressInGoogleMaps.Click += new System.EventHandler(this.menuItem_Context_FindAddressInGoogleMaps_Click);
			// 
			// buttonClose
			// 
			resources.ApplyResources(this.buttonClose, "buttonClose");
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.UseVisualStyleBackColor = true;
			this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
			// 
			// labelFilter
			// 
			resources.ApplyResources(this.labelFilter, "labelFilter");
			this.labelFilter.Name = "labelFilter";
			// 
			// textFilter
			// 
			resources.ApplyResources(this.textFilter, "textFilter");
			this.textFilter.Name = "textFilter";
			this.textFilter.TextChanged += new System.EventHandler(this.textFilter_TextChanged);
			this.textFilter.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textFilter_KeyDown);
			// 
			// panelFilter
			// 
			resources.ApplyResources(this.panelFilter, "panelFilter");
			this.panelFilter.BackColor = System.Drawing.SystemColors.Control;
			this.panelFilter.Controls.Add(this.labelFilter, 1, 0);
			this.panelFilter.Controls.Add(this.buttonClose, 0, 0);
			this.panelFilter.Controls.Add(this.textFilter, 2, 0);
			this.panelFilter.Name = "panelFilter";
			// 
			// vScrollBar
			// 
			resources.ApplyResources(this.vScrollBar, "vScrollBar");
			this.vScrollBar.Name = "vScrollBar";
			this.vScrollBar.ValueChanged += new System.EventHandler(this.vScrollBar_ValueChanged);
			// 
			// ControlContacts2
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Controls.Add(this.vScrollBar);
			this.Controls.Add(this.panelFilter);
			this.DoubleBuffered = true;
			this.Name = "ControlContacts2";
			this.Load += new System.EventHandler(this.ControlContacts2_Load);
			this.DoubleClick += new System.EventHandler(this.ControlContacts2_DoubleClick);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.ControlContacts2_Paint);
			this.Leave += new System.EventHandler(this.ControlContacts2_Leave);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ControlContacts2_MouseDown);
			this.Resize += new System.EventHandler(this.ControlContacts2_Resize);
			this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ControlContacts2_KeyPress);
			this.Enter += new System.EventHandler(this.ControlContacts2_Enter);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ControlContacts2_MouseUp);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ControlContacts2_KeyDown);
			this.menuContext.ResumeLayout(false);
			this.panelFilter.ResumeLayout(false);
			this.panelFilter.PerformLayout();
			this.ResumeLayout(false);

		}

		private System.ComponentModel.IContainer components;
		private UnselectableScrollbar vScrollBar;
		private System.Windows.Forms.ContextMenuStrip menuContext;
		private System.Windows.Forms.ToolStripMenuItem menuItem_Context_Open;
		private System.Windows.Forms.ToolStripMenuItem menuItem_Context_SendMail;
		private System.Windows.Forms.ToolStripMenuItem menuItem_Context_NewContact;
		private System.Windows.Forms.ToolStripMenuItem menuItem_Context_CommunicationHistory;
		private System.Windows.Forms.ToolStripMenuItem menuItem_Context_AttachmentHistory;
		private System.Windows.Forms.ToolStripMenuItem menuItem_Context_DeleteContact;
		private System.Windows.Forms.ToolStripMenuItem menuItem_Context_FindAddressInGoogleMaps;
		private System.Windows.Forms.ToolStripMenuItem menuItem_Context_SortContacts;
		private System.Windows.Forms.ToolStripMenuItem menuItem_Context_SortContacts_Alphabetically;
		private System.Windows.Forms.ToolStripMenuItem menuItem_Context_SortContacts_ByOnlineStatus;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
	}
}
