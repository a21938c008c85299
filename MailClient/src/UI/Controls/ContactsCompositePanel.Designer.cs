using System;

namespace MailClient.UI.Controls
{
    partial class ContactsCompositePanel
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
        	this.controlContactFolders = new MailClient.UI.Controls.controlContactFolders();
        	this.SuspendLayout();
        	// 
        	// controlContactFolders
        	// 
        	this.controlContactFolders.AllowDragDrop = true;
        	this.controlContactFolders.BackColor = System.Drawing.SystemColors.Control;
        	this.controlContactFolders.CheckSubfolders = false;
        	this.controlContactFolders.DefaultFolderType = MailClient.Storage.Application.FolderType.Contact;
        	this.controlContactFolders.Dock = System.Windows.Forms.DockStyle.Fill;
        	this.controlContactFolders.FilterFolderType = false;
        	this.controlContactFolders.Font = new System.Drawing.Font("Tahoma", 8.25F);
        	this.controlContactFolders.HideSelection = false;
        	this.controlContactFolders.Location = new System.Drawing.Point(0, 0);
        	this.controlContactFolders.Margin = new System.Windows.Forms.Padding(48, 22, 48, 22);
        	this.controlContactFolders.Name = "controlContactFolders";
        	this.controlContactFolders.SelectedFolder = null;
        	this.controlContactFolders.SettingsKey = null;
        	this.controlContactFolders.ShowCheckboxes = false;
        	this.controlContactFolders.ShowContextMenu = true;
        	this.controlContactFolders.Size = new System.Drawing.Size(223, 202);
        	this.controlContactFolders.TabIndex = 0;
        	// 
        	// ContactsCompositePanel
        	// 
        	this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
        	this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
        	this.Controls.Add(this.controlContactFolders);
        	this.Name = "ContactsCompositePanel";
        	this.Size = new System.Drawing.Size(223, 202);
        	this.Load += new System.EventHandler(this.ContactsCompositePanel_Load);
        	this.ResumeLayout(false);
        }

        #endregion

        private controlContactFolders controlContactFolders;
    }
}
