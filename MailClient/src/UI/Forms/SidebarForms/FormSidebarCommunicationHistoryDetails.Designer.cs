using MailClient.Properties;
using MailClient.Resources.UI.Controls;
using MailClient.UI.Controls;

namespace MailClient.UI.Forms.SidebarForms
{
    partial class FormSidebarCommunicationHistoryDetails
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormSidebarCommunicationHistoryDetails));
            this.menuIM = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.flowLayoutPanelMailButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.toolStripLookButtonOpen = new MailClient.UI.Controls.ToolStripLookButton();
            this.toolStripLookButtonSave = new MailClient.UI.Controls.ToolStripLookButton();
            this.toolStripLookButtonZoomIn = new MailClient.UI.Controls.ToolStripLookButton();
            this.toolStripLookButtonZoomOut = new MailClient.UI.Controls.ToolStripLookButton();
            this.controlMessageDetail = new MailClient.UI.Controls.controlMessageDetail();
            this.toolStripLookButtonCopy = new MailClient.UI.Controls.ToolStripLookButton();
            this.flowLayoutPanelMailButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenuStripIM
            // 
            this.menuIM.Name = "contextMenuStripIM";
            resources.ApplyResources(this.menuIM, "menuIM");
            // 
            // flowLayoutPanelMailButtons
            // 
            resources.ApplyResources(this.flowLayoutPanelMailButtons, "flowLayoutPanelMailButtons");
            this.flowLayoutPanelMailButtons.BackColor = System.Drawing.Color.Transparent;
            this.flowLayoutPanelMailButtons.Controls.Add(this.toolStripLookButtonOpen);
            this.flowLayoutPanelMailButtons.Controls.Add(this.toolStripLookButtonSave);
            this.flowLayoutPanelMailButtons.Controls.Add(this.toolStripLookButtonZoomIn);
            this.flowLayoutPanelMailButtons.Controls.Add(this.toolStripLookButtonZoomOut);
            this.flowLayoutPanelMailButtons.Name = "flowLayoutPanelMailButtons";
            // 
            // toolStripLookButtonOpen
            // 
            resources.ApplyResources(this.toolStripLookButtonOpen, "toolStripLookButtonOpen");
            this.toolStripLookButtonOpen.AutoSizing = true;
            this.toolStripLookButtonOpen.BackColor = System.Drawing.Color.Transparent;
            this.toolStripLookButtonOpen.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(197)))), ((int)(((byte)(231)))), ((int)(((byte)(246)))));
            this.toolStripLookButtonOpen.CheckedBackColor = System.Drawing.Color.Empty;
            this.toolStripLookButtonOpen.DropDownContextMenu = null;
            this.toolStripLookButtonOpen.Image = MailClient.Properties.Resources.open;
            this.toolStripLookButtonOpen.ImageAlignment = MailClient.UI.Controls.ToolStripLookButton.Alignment.ImageBeforeText;
            this.toolStripLookButtonOpen.ImageSize = new System.Drawing.Size(16, 16);
            this.toolStripLookButtonOpen.Name = "toolStripLookButtonOpen";
            this.toolStripLookButtonOpen.PressedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(238)))), ((int)(((byte)(248)))), ((int)(((byte)(252)))));
            this.toolStripLookButtonOpen.SelectedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(238)))), ((int)(((byte)(248)))), ((int)(((byte)(252)))));
            this.toolStripLookButtonOpen.Style = MailClient.UI.Controls.ToolStripLookButton.DisplayStyle.ImageAndText;
            this.toolStripLookButtonOpen.ToolTipText = null;
            this.toolStripLookButtonOpen.UseSystemColors = false;
            this.toolStripLookButtonOpen.ButtonClicked += new System.EventHandler(this.toolStripLookButtonOpen_ButtonClicked);
            // 
            // toolStripLookButtonSave
            // 
            resources.ApplyResources(this.toolStripLookButtonSave, "toolStripLookButtonSave");
            this.toolStripLookButtonSave.AutoSizing = true;
            this.toolStripLookButtonSave.BackColor = System.Drawing.Color.Transparent;
            this.toolStripLookButtonSave.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(197)))), ((int)(((byte)(231)))), ((int)(((byte)(246)))));
            this.toolStripLookButtonSave.CheckedBackColor = System.Drawing.Color.Empty;
            this.toolStripLookButtonSave.DropDownContextMenu = null;
            this.toolStripLookButtonSave.Image = ((System.Drawing.Image)(resources.GetObject("toolStripLookButtonSave.Image")));
            this.toolStripLookButtonSave.ImageAlignment = MailClient.UI.Controls.ToolStripLookButton.Alignment.ImageBeforeText;
            this.toolStripLookButtonSave.ImageSize = new System.Drawing.Size(16, 16);
            this.toolStripLookButtonSave.Name = "toolStripLookButtonSave";
            this.toolStripLookButtonSave.PressedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(238)))), ((int)(((byte)(248)))), ((int)(((byte)(252)))));
            this.toolStripLookButtonSave.SelectedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(238)))), ((int)(((byte)(248)))), ((int)(((byte)(252)))));
            this.toolStripLookButtonSave.Style = MailClient.UI.Controls.ToolStripLookButton.DisplayStyle.ImageAndText;
            this.toolStripLookButtonSave.ToolTipText = null;
            this.toolStripLookButtonSave.UseSystemColors = false;
            this.toolStripLookButtonSave.ButtonClicked += new System.EventHandler(this.toolStripLookButtonSave_ButtonClicked);
            // 
            // toolStripLookButtonZoomIn
            // 
            resources.ApplyResources(this.toolStripLookButtonZoomIn, "toolStripLookButtonZoomIn");
            this.toolStripLookButtonZoomIn.AutoSizing = true;
            this.toolStripLookButtonZoomIn.BackColor = System.Drawing.Color.Transparent;
            this.toolStripLookButtonZoomIn.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(197)))), ((int)(((byte)(231)))), ((int)(((byte)(246)))));
            this.toolStripLookButtonZoomIn.CheckedBackColor = System.Drawing.Color.Empty;
            this.toolStripLookButtonZoomIn.DropDownContextMenu = null;
            this.toolStripLookButtonZoomIn.Image = MailClient.Properties.Resources.zoom_in;
            this.toolStripLookButtonZoomIn.ImageAlignment = MailClient.UI.Controls.ToolStripLookButton.Alignment.ImageBeforeText;
            this.toolStripLookButtonZoomIn.ImageSize = new System.Drawing.Size(16, 16);
            this.toolStripLookButtonZoomIn.Name = "toolStripLookButtonZoomIn";
            this.toolStripLookButtonZoomIn.PressedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(238)))), ((int)(((byte)(248)))), ((int)(((byte)(252)))));
            this.toolStripLookButtonZoomIn.SelectedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(238)))), ((int)(((byte)(248)))), ((int)(((byte)(252)))));
            this.toolStripLookButtonZoomIn.Style = MailClient.UI.Controls.ToolStripLookButton.DisplayStyle.ImageAndText;
            this.toolStripLookButtonZoomIn.ToolTipText = null;
            this.toolStripLookButtonZoomIn.UseSystemColors = false;
            this.toolStripLookButtonZoomIn.ButtonClicked += new System.EventHandler(this.toolStripLookButtonZoomIn_ButtonClicked);
            // 
            // toolStripLookButtonZoomOut
            // 
            resources.ApplyResources(this.toolStripLookButtonZoomOut, "toolStripLookButtonZoomOut");
            this.toolStripLookButtonZoomOut.AutoSizing = true;
            this.toolStripLookButtonZoomOut.BackColor = System.Drawing.Color.Transparent;
            this.toolStripLookButtonZoomOut.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(197)))), ((int)(((byte)(231)))), ((int)(((byte)(246)))));
            this.toolStripLookButtonZoomOut.CheckedBackColor = System.Drawing.Color.Empty;
            this.toolStripLookButtonZoomOut.DropDownContextMenu = null;
            this.toolStripLookButtonZoomOut.Image = MailClient.Properties.Resources.zoom_out;
            this.toolStripLookButtonZoomOut.ImageAlignment = MailClient.UI.Controls.ToolStripLookButton.Alignment.ImageBeforeText;
            this.toolStripLookButtonZoomOut.ImageSize = new System.Drawing.Size(16, 16);
            this.toolStripLookButtonZoomOut.Name = "toolStripLookButtonZoomOut";
            this.toolStripLookButtonZoomOut.PressedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(238)))), ((int)(((byte)(248)))), ((int)(((byte)(252)))));
            this.toolStripLookButtonZoomOut.SelectedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(238)))), ((int)(((byte)(248)))), ((int)(((byte)(252)))));
            this.toolStripLookButtonZoomOut.Style = MailClient.UI.Controls.ToolStripLookButton.DisplayStyle.ImageAndText;
            this.toolStripLookButtonZoomOut.ToolTipText = null;
            this.toolStripLookButtonZoomOut.UseSystemColors = false;
            this.toolStripLookButtonZoomOut.ButtonClicked += new System.EventHandler(this.toolStripLookButtonZoomOut_ButtonClicked);
            // 
            // controlMessageDetail
            // 
            this.controlMessageDetail.BackColor = System.Drawing.SystemColors.ControlDark;
            resources.ApplyResources(this.controlMessageDetail, "controlMessageDetail");
            this.controlMessageDetail.Name = "controlMessageDetail";
            // 
            // toolStripLookButtonCopy
            // 
            resources.ApplyResources(this.toolStripLookButtonCopy, "toolStripLookButtonCopy");
            this.toolStripLookButtonCopy.AutoSizing = true;
            this.toolStripLookButtonCopy.BackColor = System.Drawing.Color.Transparent;
            this.toolStripLookButtonCopy.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(197)))), ((int)(((byte)(231)))), ((int)(((byte)(246)))));
            this.toolStripLookButtonCopy.CheckedBackColor = System.Drawing.Color.Empty;
            this.toolStripLookButtonCopy.DropDownContextMenu = null;
            this.toolStripLookButtonCopy.Image = MailClient.Properties.Resources.copy;
            this.toolStripLookButtonCopy.ImageAlignment = MailClient.UI.Controls.ToolStripLookButton.Alignment.ImageBeforeText;
            this.toolStripLookButtonCopy.ImageSize = new System.Drawing.Size(16, 16);
            this.toolStripLookButtonCopy.Name = "toolStripLookButtonCopy";
            this.toolStripLookButtonCopy.PressedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(238)))), ((int)(((byte)(248)))), ((int)(((byte)(252)))));
            this.toolStripLookButtonCopy.SelectedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(238)))), ((int)(((byte)(248)))), ((int)(((byte)(252)))));
            this.toolStripLookButtonCopy.Style = MailClient.UI.Controls.ToolStripLookButton.DisplayStyle.ImageAndText;
            this.toolStripLookButtonCopy.ToolTipText = null;
            this.toolStripLookButtonCopy.UseSystemColors = false;
            this.toolStripLookButtonCopy.ButtonClicked += new System.EventHandler(this.toolStripLookButtonCopy_ButtonClicked);
            // 
            // FormSidebarCommunicationHistoryDetails
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.controlMessageDetail);
            this.Controls.Add(this.flowLayoutPanelMailButtons);
            this.Controls.Add(this.toolStripLookButtonCopy);
            this.Name = "FormSidebarCommunicationHistoryDetails";
            this.flowLayoutPanelMailButtons.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.ContextMenuStrip menuIM;
        private MailClient.UI.Controls.ToolStripLookButton toolStripLookButtonOpen;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelMailButtons;
        private MailClient.UI.Controls.ToolStripLookButton toolStripLookButtonSave;
        private controlMessageDetail controlMessageDetail;
        private MailClient.UI.Controls.ToolStripLookButton toolStripLookButtonCopy;
        private MailClient.UI.Controls.ToolStripLookButton toolStripLookButtonZoomIn;
        private MailClient.UI.Controls.ToolStripLookButton toolStripLookButtonZoomOut;
    }
}
