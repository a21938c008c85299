using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MailClient.Mail;
using MailClient.Storage.Application.Contact;

namespace MailClient.UI.Controls.ControlSidebar
{
    /// <summary>
    /// The right-hand sidebar: its boxes stacked from top to bottom with a splitter between two
    /// neighbours. Boxes with a fixed height (and minimized ones, only their header) keep it; the
    /// others share the rest of the height in proportion to their preferred heights. Dragging a
    /// splitter moves height from one neighbour to the other. Every box hears which contact (or
    /// which mail address without a contact) is shown. A box asking to be detached moves into a
    /// window of its own and comes back when it asks to be attached or its window is closed.
    /// </summary>
    public partial class ControlSidebar : UserControl
    {
        private const int SPLITTER_HEIGHT = 4;

        private readonly List<ControlSidebarBox> boxes = new List<ControlSidebarBox>();
        private readonly List<ControlSidebarSplitter> splitters = new List<ControlSidebarSplitter>();
        private readonly Dictionary<ControlSidebarBox, bool> minimized = new Dictionary<ControlSidebarBox, bool>();
        private ContactItem contact;
        private MailAddress mailAddress;

        public ControlSidebar()
        {
            this.SetStyle(ControlStyles.ResizeRedraw, true);
        }

        /// <summary>
        /// The boxes in their order, attached or detached.
        /// </summary>
        [Browsable(false)]
        public IList<ControlSidebarBox> Boxes
        {
            get { return boxes.AsReadOnly(); }
        }

        /// <summary>
        /// The contact the boxes show; setting it clears MailAddress.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ContactItem Contact
        {
            get { return contact; }
            set
            {
                contact = value;
                mailAddress = null;
                notifyContactChanged();
            }
        }

        /// <summary>
        /// The mail address the boxes show when it belongs to no contact; setting it clears
        /// Contact.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public MailAddress MailAddress
        {
            get { return mailAddress; }
            set
            {
                mailAddress = value;
                contact = null;
                notifyContactChanged();
            }
        }

        /// <summary>
        /// Adds a box at the bottom, with its caption, picture, saved sizes and minimized state.
        /// </summary>
        public void AddBox(ControlSidebarBox box)
        {
            SidebarBoxInfo info = SidebarManager.GetInfoForSidebarBox(box.GetType());
            box.Text = info.Name;
            minimized[box] = info.IsMinimized;
            SidebarManager.ApplySettingsToBox(box);

            handleDetaching(box);
            boxes.Add(box);
            attach(box);
        }

        private void notifyContactChanged()
        {
            ContactChangedEventArgs e = new ContactChangedEventArgs(contact, mailAddress);
            foreach (ControlSidebarBox box in boxes)
            {
                box.NotifySidebarContactChanged(e);
            }
        }

        /// <summary>
        /// Lets the box move into a window of its own and back (ControlSidebar.Detach.cs).
        /// </summary>
        partial void handleDetaching(ControlSidebarBox box);

        partial void closeDetachedWindows();

        private void attach(ControlSidebarBox box)
        {
            box.Dock = DockStyle.None;
            box.IsDetached = false;
            box.Sidebar = this;
            this.Controls.Add(box);
            rebuildSplitters();
        }

        private List<ControlSidebarBox> attachedBoxes()
        {
            List<ControlSidebarBox> result = new List<ControlSidebarBox>();
            foreach (ControlSidebarBox box in boxes)
            {
                if (!box.IsDetached)
                {
                    result.Add(box);
                }
            }
            return result;
        }

        /// <summary>
        /// One splitter between each two neighbouring attached boxes.
        /// </summary>
        private void rebuildSplitters()
        {
            foreach (ControlSidebarSplitter splitter in splitters)
            {
                this.Controls.Remove(splitter);
                splitter.Dispose();
            }
            splitters.Clear();

            List<ControlSidebarBox> attached = attachedBoxes();
            for (int i = 1; i < attached.Count; i++)
            {
                ControlSidebarSplitter splitter = new ControlSidebarSplitter();
                splitter.Height = SPLITTER_HEIGHT;
                splitter.Tag = i;
                splitter.SplitterMoved += splitter_SplitterMoved;
                splitters.Add(splitter);
                this.Controls.Add(splitter);
            }
            PerformLayout();
        }

        private void splitter_SplitterMoved(object sender, ControlSidebarSplitter.SplitterMovedEventArgs e)
        {
            List<ControlSidebarBox> attached = attachedBoxes();
            int index = (int)((ControlSidebarSplitter)sender).Tag;
            ControlSidebarBox above = attached[index - 1];
            ControlSidebarBox below = attached[index];

            // The move is limited so neither neighbour gets smaller than its minimum.
            int pixels = e.PixelsMoved;
            pixels = Math.Max(pixels, above.MinimumHeight - above.Height);
            pixels = Math.Min(pixels, below.Height - below.MinimumHeight);

            above.PreferredHeight = above.Height + pixels;
            below.PreferredHeight = below.Height - pixels;
            SidebarManager.SaveInfoForBox(above);
            SidebarManager.SaveInfoForBox(below);
            PerformLayout();
        }

        private int heightOf(ControlSidebarBox box)
        {
            bool isMinimized;
            if (minimized.TryGetValue(box, out isMinimized) && isMinimized)
            {
                return box.HeaderHeight;
            }
            return box.PreferredHeight;
        }

        private bool isFlexible(ControlSidebarBox box)
        {
            bool isMinimized;
            return !box.FixedHeight && !(minimized.TryGetValue(box, out isMinimized) && isMinimized);
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);

            List<ControlSidebarBox> attached = attachedBoxes();
            if (attached.Count == 0)
            {
                return;
            }

            Rectangle area = this.DisplayRectangle;
            int free = area.Height - splitters.Count * SPLITTER_HEIGHT;
            int flexibleWanted = 0;
            foreach (ControlSidebarBox box in attached)
            {
                if (isFlexible(box))
                {
                    flexibleWanted += box.PreferredHeight;
                }
                else
                {
                    free -= heightOf(box);
                }
            }

            int top = area.Top;
            int flexibleLeft = free;
            int flexibleWantedLeft = flexibleWanted;
            for (int i = 0; i < attached.Count; i++)
            {
                ControlSidebarBox box = attached[i];
                int height;
                if (isFlexible(box))
                {
                    // The last flexible box takes what is left, so no pixel is lost to rounding.
                    height = flexibleWantedLeft == box.PreferredHeight
                        ? flexibleLeft
                        : (int)((long)flexibleLeft * box.PreferredHeight / Math.Max(1, flexibleWantedLeft));
                    height = Math.Max(height, box.MinimumHeight);
                    flexibleLeft -= height;
                    flexibleWantedLeft -= box.PreferredHeight;
                }
                else
                {
                    height = heightOf(box);
                }

                box.SetBounds(area.Left, top, area.Width, height);
                top += height;
                if (i < splitters.Count)
                {
                    splitters[i].SetBounds(area.Left, top, area.Width, SPLITTER_HEIGHT);
                    top += SPLITTER_HEIGHT;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                closeDetachedWindows();
            }
            base.Dispose(disposing);
        }
    }
}
