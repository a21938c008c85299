using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using MailClient.UI.Themes;
using MailClient.Utils;

namespace MailClient.UI.Controls.ControlSidebar
{
    /// <summary>
    /// A box of the sidebar: a header strip with the box's caption and its icons (clicking one
    /// toggles it and runs its action), over the box's content. The sidebar sizes the boxes from
    /// their PreferredHeight (kept as it is while FixedHeight) and tells them which contact is
    /// shown. A box can ask to be detached into a window of its own and back.
    /// </summary>
    public class ControlSidebarBox : UserControl
    {
        private const int HEADER_HEIGHT = 22;
        private const int ICON_SPACING = 4;

        /// <summary>
        /// The header icons, drawn from the right edge leftwards in this order.
        /// </summary>
        protected List<SidebarBoxHeaderIconInfo> icons = new List<SidebarBoxHeaderIconInfo>();

        /// <summary>
        /// Toggles FixedHeight.
        /// </summary>
        protected SidebarBoxHeaderIconInfo fixedHeightIcon;

        private readonly ToolTip toolTip = new ToolTip();
        private bool fixedHeight;
        private int preferredHeight = 150;
        private int minimumHeight = HEADER_HEIGHT;
        private bool isActive;
        private bool isDetached;
        private ControlSidebar sidebar;

        public event EventHandler AttachNeeded;

        public event EventHandler DetachNeeded;

        /// <summary>
        /// The mouse left the box for a window that is not part of it.
        /// </summary>
        public event EventHandler MouseLeaveToAnotherWindow;

        public ControlSidebarBox()
        {
            this.SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
            this.Padding = new Padding(1, HEADER_HEIGHT, 1, 1);

            fixedHeightIcon = new SidebarBoxHeaderIconInfo(String.Empty, Properties.Resources.no_resize, Properties.Resources.no_resize,
                delegate(SidebarBoxHeaderIconInfo info) { FixedHeight = info.IsSelected; });
            icons.Add(fixedHeightIcon);

            if (!UIUtils.DesignMode)
            {
                CultureChanger.Instance.CultureChanged += CultureChanger_CultureChanged;
            }
        }

        public IList<SidebarBoxHeaderIconInfo> Icons
        {
            get { return icons; }
        }

        [Browsable(false)]
        public int HeaderHeight
        {
            get { return HEADER_HEIGHT; }
        }

        /// <summary>
        /// The sidebar holding the box; null while detached or not placed.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ControlSidebar Sidebar
        {
            get { return sidebar; }
            internal set { sidebar = value; }
        }

        /// <summary>
        /// The box keeps its PreferredHeight when the sidebar is resized.
        /// </summary>
        [DefaultValue(false)]
        public bool FixedHeight
        {
            get { return fixedHeight; }
            set
            {
                fixedHeight = value;
                fixedHeightIcon.IsSelected = value;
                Invalidate(HeaderRectangle);
                if (sidebar != null)
                {
                    sidebar.PerformLayout();
                }
            }
        }

        /// <summary>
        /// The height the box asks the sidebar for.
        /// </summary>
        [DefaultValue(150)]
        public int PreferredHeight
        {
            get { return preferredHeight; }
            set { preferredHeight = Math.Max(value, minimumHeight); }
        }

        /// <summary>
        /// The smallest height the sidebar gives the box while it is not minimized.
        /// </summary>
        public int MinimumHeight
        {
            get { return minimumHeight; }
            set { minimumHeight = Math.Max(value, HEADER_HEIGHT); }
        }

        /// <summary>
        /// Set while a details pop-up of the box is shown; the header is drawn highlighted.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsActive
        {
            get { return isActive; }
            set
            {
                isActive = value;
                Invalidate(HeaderRectangle);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual bool IsDetached
        {
            get { return isDetached; }
            set { isDetached = value; }
        }

        /// <summary>
        /// The part of the box whose content scrolls when the box is resized.
        /// </summary>
        [Browsable(false)]
        public virtual Rectangle ResizeRectangle
        {
            get { return DisplayRectangle; }
        }

        /// <summary>
        /// How far the content can be scrolled to make up for a resize; a box without scrolling
        /// content takes none.
        /// </summary>
        public virtual ResizeInfo GetResizeInfo(ResizeInfo maxPixelsToResize)
        {
            return new ResizeInfo(0, 0);
        }

        public virtual void PerformResize(ResizeInfo info)
        {
        }

        /// <summary>
        /// The contact (or the mail address without a contact) the sidebar shows changed.
        /// </summary>
        protected virtual void SidebarContactChanged(ContactChangedEventArgs e)
        {
        }

        internal void NotifySidebarContactChanged(ContactChangedEventArgs e)
        {
            SidebarContactChanged(e);
        }

        protected virtual void OnCultureChanged(EventArgs e)
        {
            Invalidate(HeaderRectangle);
        }

        protected void OnAttachNeeded(EventArgs e)
        {
            if (AttachNeeded != null)
            {
                AttachNeeded(this, e);
            }
        }

        protected void OnDetachNeeded(EventArgs e)
        {
            if (DetachNeeded != null)
            {
                DetachNeeded(this, e);
            }
        }

        private void CultureChanger_CultureChanged(object sender, EventArgs e)
        {
            if (IsHandleCreated && !IsDisposed)
            {
                BeginInvoke(new MethodInvoker(delegate { OnCultureChanged(EventArgs.Empty); }));
            }
        }

        private Rectangle HeaderRectangle
        {
            get { return new Rectangle(0, 0, Width, HEADER_HEIGHT); }
        }

        /// <summary>
        /// Places the icons from the right edge of the header leftwards.
        /// </summary>
        private void layoutIcons()
        {
            int right = Width - ICON_SPACING;
            foreach (SidebarBoxHeaderIconInfo icon in icons)
            {
                Size size = icon.Image == null ? new Size(16, 16) : icon.Image.Size;
                right -= size.Width;
                icon.Bounds = new Rectangle(right, (HEADER_HEIGHT - size.Height) / 2, size.Width, size.Height);
                right -= ICON_SPACING;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            IColorTheme theme = ThemeManager.Instance.ActiveTheme;
            Rectangle header = HeaderRectangle;
            if (header.Width > 0)
            {
                Color start = isActive ? PaintUtils.ChangeColorByOffset(theme.SidebarHeaderStart, -20) : theme.SidebarHeaderStart;
                Color end = isActive ? PaintUtils.ChangeColorByOffset(theme.SidebarHeaderEnd, -20) : theme.SidebarHeaderEnd;
                using (LinearGradientBrush brush = new LinearGradientBrush(header, start, end, LinearGradientMode.Vertical))
                {
                    e.Graphics.FillRectangle(brush, header);
                }
            }

            layoutIcons();
            int textRight = Width - ICON_SPACING;
            foreach (SidebarBoxHeaderIconInfo icon in icons)
            {
                Image image = icon.IsSelected && icon.SelectedImage != null ? icon.SelectedImage : icon.Image;
                if (image != null)
                {
                    e.Graphics.DrawImage(image, icon.Bounds);
                }
                if (icon.IsSelected || icon.MouseOver)
                {
                    using (Pen pen = new Pen(theme.SidebarBorder))
                    {
                        e.Graphics.DrawRectangle(pen, Rectangle.Inflate(icon.Bounds, 1, 1));
                    }
                }
                textRight = Math.Min(textRight, icon.Bounds.Left - ICON_SPACING);
            }

            Rectangle textBounds = new Rectangle(ICON_SPACING, 0, Math.Max(0, textRight - ICON_SPACING), HEADER_HEIGHT);
            TextRenderer.DrawText(e.Graphics, Text, Font, textBounds, theme.SidebarHeaderFontColorDark,
                TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);

            using (Pen pen = new Pen(theme.SidebarBorder))
            {
                e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
                e.Graphics.DrawLine(pen, 0, HEADER_HEIGHT - 1, Width, HEADER_HEIGHT - 1);
            }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate(HeaderRectangle);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            SidebarBoxHeaderIconInfo over = iconAt(e.Location);
            bool changed = false;
            foreach (SidebarBoxHeaderIconInfo icon in icons)
            {
                bool mouseOver = icon == over;
                changed |= icon.MouseOver != mouseOver;
                icon.MouseOver = mouseOver;
            }
            if (changed)
            {
                toolTip.SetToolTip(this, over == null ? null : over.ToolTipText);
                Invalidate(HeaderRectangle);
            }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);

            SidebarBoxHeaderIconInfo icon = iconAt(e.Location);
            if (icon != null && e.Button == MouseButtons.Left)
            {
                icon.IsSelected = !icon.IsSelected;
                Invalidate(HeaderRectangle);
                if (icon.ClickAction != null)
                {
                    icon.ClickAction(icon);
                }
            }
        }

        /// <summary>
        /// Clears the hover marks; when the mouse went to a window outside the box (not one of its
        /// children), MouseLeaveToAnotherWindow follows.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);

            foreach (SidebarBoxHeaderIconInfo icon in icons)
            {
                icon.MouseOver = false;
            }
            Invalidate(HeaderRectangle);

            Control under = Control.FromChildHandle(WinApi.Win32.WindowFromPoint(Control.MousePosition));
            if (under == null || (under != this && !this.Contains(under)))
            {
                if (MouseLeaveToAnotherWindow != null)
                {
                    MouseLeaveToAnotherWindow(this, e);
                }
            }
        }

        private SidebarBoxHeaderIconInfo iconAt(Point location)
        {
            if (location.Y >= HEADER_HEIGHT)
            {
                return null;
            }
            foreach (SidebarBoxHeaderIconInfo icon in icons)
            {
                if (icon.Bounds.Contains(location))
                {
                    return icon;
                }
            }
            return null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                CultureChanger.Instance.CultureChanged -= CultureChanger_CultureChanged;
                toolTip.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
