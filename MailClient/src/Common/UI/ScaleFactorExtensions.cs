using System;
using System.Drawing;
using System.Windows.Forms;

namespace MailClient.Common.UI
{
    /// <summary>
    /// The resolution of a window or screen as a factor of 96 dots per inch.
    /// </summary>
    public static class ScaleFactorExtensions
    {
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
