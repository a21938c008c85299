/*
 * A fill-docked tool strip that stacks ToolStripExpandableButton sections vertically. Before each
 * layout it computes how tall each expanded section should be from the space that remains, and the
 * buttons read that value when they are sized. It keeps its own renderer in place, turns on
 * composited painting on newer Windows, and under Mono clicks a section when the left button is
 * released over it.
 */
using System;
using System.Windows.Forms;

namespace MailClient.UI.Controls.ToolStripControls
{
    public class CustomToolStrip : ToolStrip
    {
        /// <summary>
        /// Kept so OnRendererChanged can put it back.
        /// </summary>
        private CustomRenderer renderer;
        private int optimalExpandedSize;

        public int OptimalExpandedSize
        {
            get { return optimalExpandedSize; }
        }

        public CustomToolStrip()
        {
            Dock = DockStyle.Fill;
            GripStyle = ToolStripGripStyle.Hidden;
            Margin = new Padding(0);
            CanOverflow = false;
            AutoSize = false;

            Renderer = renderer = new CustomRenderer();
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;

                // Composited painting is set for NT 5.2 and anything with major version 6 or
                // higher, but not for 5.0 or 5.1.
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    if (Environment.OSVersion.Version.Major >= 5)
                    {
                        // If not xp, turn on WS_EX_COMPOSITED
                        if (Environment.OSVersion.Version.Major > 5 || Environment.OSVersion.Version.Minor > 1)
                            cp.ExStyle |= 0x02000000;
                    }
                }

                return cp;
            }
        }

        /// <summary>
        /// Reassigning Renderer raises this event again, but the check then passes, so it does not
        /// loop.
        /// </summary>
        protected override void OnRendererChanged(EventArgs e)
        {
            // Avoid someone luring this renderer away
            if (!(Renderer is CustomRenderer))
                Renderer = renderer;

            base.OnRendererChanged(e);
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            // Computed before the base layout so the buttons' GetPreferredSize sees the current
            // value.
            ComputeSizeValues();
            base.OnLayout(e);
        }

        /// <summary>
        /// Mono's ToolStrip clicks no item that hosts a control, so the section whose header the
        /// left button is released on is clicked here.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs mea)
        {
            base.OnMouseUp(mea);
            ToolStripExpandableButton button = GetItemAt(mea.Location) as ToolStripExpandableButton;
            // The Mono.Runtime type exists only under Mono, so on other runtimes this adds no
            // second click.
            if (button != null && mea.Button == MouseButtons.Left && Type.GetType("Mono.Runtime") != null)
                button.PerformClick();
        }

        /// <summary>
        /// E.g. a display height of 400 with one collapsed section (height 30, margin 4) and two
        /// expanded ones (margin 4 each) gives 400-34-4-4 = 358, so each expanded section gets 179.
        /// Other item types are ignored, having none expanded divides by 1, and an empty strip
        /// keeps the previous value.
        /// </summary>
        public void ComputeSizeValues()
        {
            if (Items.Count > 0)
            {
                int height = DisplayRectangle.Height;
                int expanded = 0;

                ToolStripExpandableButton btn;

                foreach (ToolStripItem item in Items)
                {
                    if ((btn = item as ToolStripExpandableButton) != null)
                    {
                        if (!btn.Expanded)
                            height -= (btn.CollapsedHeight + btn.Margin.Vertical);
                        else
                        {
                            ++expanded;
                            height -= btn.Margin.Vertical;
                        }
                    }
                }

                optimalExpandedSize = height / Math.Max(expanded, 1);
            }
        }
    }
}
