using System;
using System.Drawing;

namespace MailClient.UI
{
    /// <summary>
    /// Scales pixel sizes laid out for 96 dots per inch to the screen's resolution.
    /// </summary>
    public class DisplaySettingsManager
    {
        private static readonly DisplaySettingsManager instance = new DisplaySettingsManager();

        private readonly float factor;

        public static DisplaySettingsManager Instance
        {
            get { return instance; }
        }

        private DisplaySettingsManager()
        {
            using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
            {
                factor = g.DpiY / 96f;
            }
        }

        public int Scale(int value)
        {
            return (int)Math.Round(value * factor);
        }
    }
}
