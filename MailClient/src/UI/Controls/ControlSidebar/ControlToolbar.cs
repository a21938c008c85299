/*
 * A fixed 18-pixel-high panel that paints its whole client area with a vertical gradient between
 * the active theme's tool strip colors, then draws a one-pixel line in the theme's sidebar border
 * color along the top and bottom edges.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using MailClient.UI.Themes;

namespace MailClient.UI.Controls.ControlSidebar
{
    public class ControlToolbar : Panel
    {
        public ControlToolbar()
        {
            // Together these styles make the control paint itself double-buffered, and
            // ResizeRedraw repaints the whole area on resize so the gradient always spans the new
            // height.
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.ResizeRedraw, true);

            this.Height = 18;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            
            using (var brush = new LinearGradientBrush(
                ClientRectangle, 
                ThemeManager.Instance.ActiveTheme.ToolStripColors.ToolStripGradientBegin,
                ThemeManager.Instance.ActiveTheme.ToolStripColors.ToolStripGradientEnd,
                LinearGradientMode.Vertical))
            {
                e.Graphics.FillRectangle(brush, ClientRectangle);
            }
            using (var pen = new Pen(ThemeManager.Instance.ActiveTheme.SidebarBorder))
            {
                e.Graphics.DrawLine(pen, 0, 0, Width, 0);
                // Height - 1 is the last visible pixel row; Height itself would fall outside the
                // control.
                e.Graphics.DrawLine(pen, 0, Height - 1, Width, Height - 1);
            }

        }
    }
}
