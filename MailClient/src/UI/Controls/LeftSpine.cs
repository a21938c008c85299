/*
 * Builds a side panel holding one vertically stacked tool strip with four items for mail,
 * calendar, task and contact folders, of which only the mail item starts expanded. The read-only
 * properties reach into each item's hosted control by casting it to the expected type.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using MailClient.UI.Controls.ToolStripControls;

namespace MailClient.UI.Controls
{
    public class LeftSpine : UserControl
    {
        private IContainer components;
        private ImageList imageListFolders;
        private ToolStripMailFolders toolStripMailFolders1;
        private ToolStripEventFolders toolStripEventFolders1;
        private ToolStripTaskFolders toolStripTaskFolders1;
        private ToolStripContacts toolStripContacts1;
        private CustomToolStrip toolStrip1;

        [Category("Nested controls")]
        public controlMailFolders ControlMailFolders => toolStripMailFolders1.Control as controlMailFolders;

        [Category("Nested controls")]
        public controlContactFolders ControlContactFolders => (toolStripContacts1.Control as ContactsCompositePanel).ControlContactFolders;

        /// <summary>
        /// This getter and the two below read the same CalendarCompositePanel, and each throws if
        /// the calendar item hosts another type.
        /// </summary>
        [Category("Nested controls")]
        public controlEventFolders ControlEventFolders => (toolStripEventFolders1.Control as CalendarCompositePanel).EventFolders;

        [Category("Nested controls")]
        public ControlDateSelector DateSelector => (toolStripEventFolders1.Control as CalendarCompositePanel).DateSelector;

        [Category("Nested controls")]
        public SplitContainerEx SplitContainer => (toolStripEventFolders1.Control as CalendarCompositePanel).SplitContainer;

        [Category("Nested controls")]
        public controlTaskFolders ControlTaskFolders => toolStripTaskFolders1.Control as controlTaskFolders;

        public LeftSpine() => this.InitializeComponent();

        protected override void Dispose(bool disposing)
        {
            // components owns imageListFolders, so disposing it also releases the image list.
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Item margins put 2 px only on inner edges, so neighbouring items sit 4 px apart while
        /// the strip's ends stay flush.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(LeftSpine));
            this.imageListFolders = new ImageList(this.components);
            this.toolStrip1 = new CustomToolStrip();
            this.toolStripMailFolders1 = new ToolStripMailFolders();
            this.toolStripEventFolders1 = new ToolStripEventFolders();
            this.toolStripTaskFolders1 = new ToolStripTaskFolders();
            this.toolStripContacts1 = new ToolStripContacts();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            this.imageListFolders.ImageStream = (ImageListStreamer)componentResourceManager.GetObject("imageListFolders.ImageStream");
            this.imageListFolders.TransparentColor = Color.Transparent;
            this.imageListFolders.Images.SetKeyName(0, "Folder");
            this.imageListFolders.Images.SetKeyName(1, "Inbox");
            this.imageListFolders.Images.SetKeyName(2, "Outbox");
            this.imageListFolders.Images.SetKeyName(3, "Sent");
            this.imageListFolders.Images.SetKeyName(4, "Trash");
            this.imageListFolders.Images.SetKeyName(5, "");
            this.imageListFolders.Images.SetKeyName(6, "");
            this.toolStrip1.AllowMerge = false;
            componentResourceManager.ApplyResources(this.toolStrip1, "toolStrip1");
            this.toolStrip1.CanOverflow = false;
            this.toolStrip1.GripMargin = new Padding(0);
            this.toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new ToolStripItem[4]
            {
                this.toolStripMailFolders1,
                this.toolStripEventFolders1,
                this.toolStripTaskFolders1,
                this.toolStripContacts1
            });
            this.toolStrip1.LayoutStyle = ToolStripLayoutStyle.VerticalStackWithOverflow;
            this.toolStrip1.Name = "toolStrip1";
            this.toolStripMailFolders1.BackColor = Color.Transparent;
            this.toolStripMailFolders1.ControlAlign = ContentAlignment.BottomCenter;
            this.toolStripMailFolders1.Expanded = true;
            componentResourceManager.ApplyResources(this.toolStripMailFolders1, "toolStripMailFolders1");
            this.toolStripMailFolders1.Margin = new Padding(0, 0, 0, 2);
            this.toolStripMailFolders1.Name = "toolStripMailFolders1";
            this.toolStripMailFolders1.Overflow = ToolStripItemOverflow.Never;
            this.toolStripMailFolders1.Padding = new Padding(1, 29, 1, 1);
            this.toolStripEventFolders1.BackColor = Color.Transparent;
            this.toolStripEventFolders1.ControlAlign = ContentAlignment.BottomCenter;
            this.toolStripEventFolders1.Expanded = false;
            componentResourceManager.ApplyResources(this.toolStripEventFolders1, "toolStripEventFolders1");
            this.toolStripEventFolders1.Margin = new Padding(0, 2, 0, 2);
            this.toolStripEventFolders1.Name = "toolStripEventFolders1";
            this.toolStripEventFolders1.Overflow = ToolStripItemOverflow.Never;
            this.toolStripEventFolders1.Padding = new Padding(1, 29, 1, 1);
            this.toolStripTaskFolders1.BackColor = Color.Transparent;
            this.toolStripTaskFolders1.ControlAlign = ContentAlignment.BottomCenter;
            this.toolStripTaskFolders1.Expanded = false;
            componentResourceManager.ApplyResources(this.toolStripTaskFolders1, "toolStripTaskFolders1");
            this.toolStripTaskFolders1.Margin = new Padding(0, 2, 0, 2);
            this.toolStripTaskFolders1.Name = "toolStripTaskFolders1";
            this.toolStripTaskFolders1.Overflow = ToolStripItemOverflow.Never;
            this.toolStripTaskFolders1.Padding = new Padding(1, 29, 1, 1);
            this.toolStripContacts1.BackColor = Color.Transparent;
            this.toolStripContacts1.ControlAlign = ContentAlignment.BottomCenter;
            this.toolStripContacts1.Expanded = false;
            componentResourceManager.ApplyResources(this.toolStripContacts1, "toolStripContacts1");
            this.toolStripContacts1.Margin = new Padding(0, 2, 0, 0);
            this.toolStripContacts1.Name = "toolStripContacts1";
            this.toolStripContacts1.Overflow = ToolStripItemOverflow.Never;
            this.toolStripContacts1.Padding = new Padding(1, 29, 1, 1);
            componentResourceManager.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.BackColor = Color.Transparent;
            this.Controls.Add(this.toolStrip1);
            this.DoubleBuffered = true;
            this.ForeColor = SystemColors.ControlText;
            this.Name = "LeftSpine";
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
