/*
 * A section of CustomToolStrip that hosts a control below a painted header. Clicking the header
 * toggles expansion, and a shift-click expands only this section and collapses the rest. A change
 * of state restyles the header, enables or disables the hosted control and relays out the parent,
 * which then shares its spare height among the expanded sections. Hovering over the header shows
 * an arrow, and a 100 ms timer polls the cursor until it leaves the header band. The hosted
 * control is placed below the header, and a counter stops the resize this causes from reaching the
 * base handler.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using MailClient.UI.Themes;

namespace MailClient.UI.Controls.ToolStripControls
{
    [System.Windows.Forms.Design.ToolStripItemDesignerAvailability(
        System.Windows.Forms.Design.ToolStripItemDesignerAvailability.ToolStrip | 
        System.Windows.Forms.Design.ToolStripItemDesignerAvailability.StatusStrip)]
    [System.ComponentModel.DesignerCategory("code")]
    public class ToolStripExpandableButton : ToolStripControlHost
    {
        /// <summary>
        /// Starts true, matching the SetHeaderStyle(true) call in the constructor.
        /// </summary>
        private bool expanded = true;
        private int headerHeight;
        private Font headerFont;
        private Color headerColor;
        private TextFormatFlags headerFormat;
        /// <summary>
        /// Set in OnParentChanged; OnClick and OnMouseMove assume it is not null.
        /// </summary>
        private CustomToolStrip customParent;
        private bool mouseOver;
        private Timer mouseOverTimer;
        private int suspended;

        public ToolStripExpandableButton(Control control)
            : base(control)
        {
            SetHeaderStyle(true);
            InitializeComponent();
            mouseOverTimer = new Timer();
            mouseOverTimer.Interval = 100;
            mouseOverTimer.Tick += new EventHandler(mouseOverTimer_Tick);

            // Theme colours are not applied in design mode.
            if (!UIUtils.DesignMode)
                setBackColor(control);
         }

         protected void InitializeComponent()
         {
         }

        /// <summary>
        /// Recurses so the hosted control and all its descendants share the spine background.
        /// </summary>
        private void setBackColor(Control control)
        {
            control.BackColor = ThemeManager.Instance.ActiveTheme.LeftSpineBackground;
            foreach (Control con in control.Controls)
            {
                setBackColor(con);
            }
        }
        protected override void OnClick(EventArgs e)
         {
             // A collapsed section enables and focuses its control before it expands.
             if (!Expanded)
             {
                 Control.Enabled = true;
                if (Control.CanFocus)
                    Control.Focus();
             }

             // The foreach casts every item of the parent, so all of them must be
             // ToolStripExpandableButton. Layout is suspended so the Expanded setters, each of
             // which asks for a layout, end in a single layout pass.
             if ((Control.ModifierKeys & Keys.Shift) != 0)
             {
                 customParent.SuspendLayout();
                 foreach (ToolStripExpandableButton button in customParent.Items)
                     button.Expanded = (button == this);
                 customParent.ResumeLayout();
             }
             else
                 Expanded = !Expanded;

             // The toggle moves or resizes the header, so the hover state is checked again against
             // the cursor.
             CheckMouseOver();
             base.OnClick(e);
         }

         protected override void OnMouseMove(MouseEventArgs mea)
         {
             // Hover starts only inside the header band, and all siblings clear their hover first
             // so only one header is highlighted.
             if (mea.Y < headerHeight && !mouseOver)
             {
                 foreach (ToolStripExpandableButton button in customParent.Items)
                     button.EndMouseOver();

                 mouseOver = true;
                Invalidate();
                 mouseOverTimer.Start();
             }

             base.OnMouseMove(mea);
         }

         private void CheckMouseOver()
         {
             if (mouseOver)
             {
                 // The cursor is mapped into the parent's coordinates to compare it with Bounds,
                 // then made relative to the item to test the header band.
                 Point pt = Parent.PointToClient(Cursor.Position);
                 Rectangle rect = Bounds;
                 if (rect.Contains(pt))
                 {
                     pt.X -= Bounds.Left;
                     pt.Y -= Bounds.Top;
                     if (pt.Y < headerHeight)
                         return;
                 }
                 EndMouseOver();
             }
         }

         private void EndMouseOver()
        {
             mouseOver = false;
        Invalidate();
             mouseOverTimer.Stop();
         }

         private void mouseOverTimer_Tick(object sender, EventArgs e)
         {
             CheckMouseOver();
         }

         /// <summary>
         /// An expanded section takes the height the parent computed, and a collapsed one, or one
         /// with no parent, takes only its header height; the width follows the parent.
         /// </summary>
         public override Size GetPreferredSize(Size constrainingSize)
         {
             Size size = base.GetPreferredSize(constrainingSize);

             if (customParent != null && Expanded)
                 size.Height = customParent.OptimalExpandedSize;
             else
                 size.Height = CollapsedHeight;

             if (customParent != null)
                 size.Width = customParent.Width;

             return size;
         }

         protected override void OnParentChanged(ToolStrip oldParent, ToolStrip newParent)
         {
             // A null parent, as on removal, is allowed; any parent other than a CustomToolStrip
             // throws.
             customParent = Parent as CustomToolStrip;
             if (customParent == null && Parent != null)
                 throw new InvalidOperationException("The ToolStripHostButton or a class derived from it cannot be added only to CustomToolStrip.");

             base.OnParentChanged(oldParent, newParent);
         }

         protected override void OnPaint(PaintEventArgs e)
         {
            Owner.Renderer.DrawItemBackground(new ToolStripItemRenderEventArgs(e.Graphics, this));

             // While hovering, the text rectangle gives up 32 pixels instead of 16 to leave room
             // for the arrow; e.g. a width of 200 leaves 168 for the text.
             Rectangle rect = new Rectangle(new Point(7, 0), new Size(this.Size.Width - (mouseOver ? 32 : 16), headerHeight));
            Owner.Renderer.DrawItemText(new ToolStripItemTextRenderEventArgs(e.Graphics, this, this.Text, rect, headerColor, headerFont, headerFormat));

             if (mouseOver)
             {
                 using (Pen pen = new Pen(ThemeManager.Instance.ActiveTheme.ToolStripColors.ToolStripGradientBegin))
                 {

                     // Expanded shows an upward triangle with its base at headerHeight/2+4 and its
                     // apex at headerHeight/2-3; collapsed shows it pointing down. E.g. a
                     // headerHeight of 24 puts the base at y=16 and the apex at y=9.
                     if (Expanded)
                     {
                         using (SolidBrush brush = new SolidBrush(ThemeManager.Instance.ActiveTheme.LeftSpineActiveHeaderFontColor))
                         {
                             e.Graphics.FillPolygon(brush, new Point[]
                             {
                                 new Point(this.Size.Width - 23, headerHeight / 2 + 4),
                                 new Point(this.Size.Width - 9, headerHeight / 2 + 4),
                                 new Point(this.Size.Width - 16, headerHeight / 2 - 3)
                             });
                         }
                         e.Graphics.DrawLine(pen,
                             new Point(this.Size.Width - 22, headerHeight / 2 + 4),
                             new Point(this.Size.Width - 10, headerHeight / 2 + 4));
                     }
                     else
                     {
                         using (SolidBrush brush = new SolidBrush(ThemeManager.Instance.ActiveTheme.LeftSpineInactiveHeaderFontColor))
                         {
                             e.Graphics.FillPolygon(brush, new Point[]
                             {
                                 new Point(this.Size.Width - 22, headerHeight / 2 - 3),
                                 new Point(this.Size.Width - 10, headerHeight / 2 - 3),
                                 new Point(this.Size.Width - 16, headerHeight / 2 + 3)
                             });
                         }
                         e.Graphics.DrawLine(pen,
                             new Point(this.Size.Width - 10, headerHeight / 2 - 3),
                             new Point(this.Size.Width - 16, headerHeight / 2 + 3));
                     }
                 }
             }

         }

         protected override void OnBoundsChanged()
         {
             if (Control != null)
             {
                 suspended++;
                 // E.g. bounds (0,0,200,150) with a 1-pixel border and a header of 24 put the
                 // control at (1,24,198,125).
                 Control.Bounds = new Rectangle(this.Bounds.Left + SystemInformation.BorderSize.Width,
                     this.Bounds.Top + headerHeight,
                     this.Bounds.Width - 2 * SystemInformation.BorderSize.Width,
                     this.Bounds.Height - SystemInformation.BorderSize.Height - headerHeight);
                 suspended--;
             }
         }

         protected override void OnHostedControlResize(EventArgs e)
         {
             if (suspended == 0)
                 base.OnHostedControlResize(e);
         }

         /// <summary>
         /// The font is Tahoma bold, one point larger than the menu font, and is created anew on
         /// each call; the header height is the font height plus 10 pixels.
         /// </summary>
         private void SetHeaderStyle(bool expanded)
         {
             Font font = SystemFonts.MenuFont;
             headerFont = new Font("Tahoma", font.SizeInPoints + 1, FontStyle.Bold);
            headerFormat = TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter;

             if (expanded)
                 headerColor = ThemeManager.Instance.ActiveTheme.LeftSpineActiveHeaderFontColor;
             else
                 headerColor = ThemeManager.Instance.ActiveTheme.LeftSpineInactiveHeaderFontColor;

             headerHeight = headerFont.Height + 10;
             Invalidate();
         }

         // Properties

         public int CollapsedHeight
         {
             // A collapsed section shows only its header.
             get { return HeaderHeight; }
         }

         public int HeaderHeight
         {
             get { return headerHeight; }
         }

         /// <summary>
         /// Always true and ignores sets, so the header stays clickable while the hosted control is
         /// disabled on collapse.
         /// </summary>
         public override bool Enabled
         {
             get
             {
                 return true;
             }
             set { }
         }

         [System.ComponentModel.Browsable(true)]
         public bool Expanded
         {
             get { return expanded; }
             // Setting the same value again still restyles and relays out; Control must not be
             // null here.
             set
             {
                 expanded = value;
                 SetHeaderStyle(value);

                 if (customParent != null)
                     customParent.PerformLayout();

                 Control.Enabled = value;
             }
         }
     }
}
