namespace MailClient.UI.Forms.SidebarForms {
	partial class FormSidebarContactDetails {
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private System.Windows.Forms.ContextMenuStrip menuIM;
		private MailClient.UI.Controls.ControlSidebar.ContactDetailsButtons contactDetailsButtons;
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormSidebarContactDetails));
			this.menuIM = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.contactDetailsButtons = new MailClient.UI.Controls.ControlSidebar.ContactDetailsButtons();
			this.SuspendLayout();
			// 
			// menuIM
			// 
			this.menuIM.Name = "contextMenuStripIM";
			resources.ApplyResources(this.menuIM, "menuIM");
			// 
			// contactDetailsButtons
			// 
			this.contactDetailsButtons.BackColor = System.Drawing.Color.Transparent;
			this.contactDetailsButtons.Contact = null;
			resources.ApplyResources(this.contactDetailsButtons, "contactDetailsButtons");
			this.contactDetailsButtons.MailAddress = null;
			this.contactDetailsButtons.Name = "contactDetailsButtons";
			// 
			// FormSidebarContactDetails
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.contactDetailsButtons);
			this.Name = "FormSidebarContactDetails";
			this.ResumeLayout(false);

		}
	}
}
