using System;
using System.Drawing;
using System.Windows.Forms;

namespace MailClient.Common.UI
{
    /// <summary>
    /// Sizes laid out for 96 dots per inch, scaled to the resolution a window is shown at.
    /// </summary>
    public static class ScaleUtils
    {
        public static Size Scale(SizeF factor, Size size)
        {
            return new Size((int)Math.Round(size.Width * factor.Width), (int)Math.Round(size.Height * factor.Height));
        }

        /// <summary>
        /// Scales by the control's resolution, or the screen's when control is null.
        /// </summary>
        public static Size Scale(Control control, Size size)
        {
            return Scale(control == null ? Screen.PrimaryScreen.GetScaleFactor() : control.GetScaleFactor(), size);
        }

        /// <summary>
        /// The control's resolution over 96 dots per inch.
        /// </summary>
        public static SizeF GetScaleFactor(this Control control)
        {
            using (Graphics g = control.CreateGraphics())
            {
                return new SizeF(g.DpiX / 96f, g.DpiY / 96f);
            }
        }

        /// <summary>
        /// The screen's resolution over 96 dots per inch. WinForms gives one resolution for all
        /// screens: the desktop's.
        /// </summary>
        public static SizeF GetScaleFactor(this Screen screen)
        {
            using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
            {
                return new SizeF(g.DpiX / 96f, g.DpiY / 96f);
            }
        }
    }
}
