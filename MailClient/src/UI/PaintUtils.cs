using System;
using System.Drawing;
using System.Windows.Forms;

namespace MailClient.UI
{
    /// <summary>
    /// Drawing helpers shared by the controls.
    /// </summary>
    public static class PaintUtils
    {
        /// <summary>
        /// The largest size with the image's proportions that fits in maxSize. Smaller images keep
        /// their size.
        /// </summary>
        public static Size GetScaledImageSize(Size imageSize, Size maxSize)
        {
            if (imageSize.Width <= maxSize.Width && imageSize.Height <= maxSize.Height)
            {
                return imageSize;
            }
            if (imageSize.Width <= 0 || imageSize.Height <= 0)
            {
                return Size.Empty;
            }

            double scale = Math.Min((double)maxSize.Width / imageSize.Width, (double)maxSize.Height / imageSize.Height);
            return new Size(Math.Max(1, (int)(imageSize.Width * scale)), Math.Max(1, (int)(imageSize.Height * scale)));
        }

        /// <summary>
        /// Draws a one-pixel frame in the control border colour just inside bounds.
        /// </summary>
        public static void DrawBorder(Graphics g, Rectangle bounds)
        {
            using (Pen pen = new Pen(SystemColors.ControlDark))
            {
                g.DrawRectangle(pen, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
            }
        }

        /// <summary>
        /// Adds offset to each channel (a negative offset darkens), keeping each in 0..255 and the
        /// alpha as it is.
        /// </summary>
        public static Color ChangeColorByOffset(Color color, int offset)
        {
            return Color.FromArgb(color.A,
                Math.Max(0, Math.Min(255, color.R + offset)),
                Math.Max(0, Math.Min(255, color.G + offset)),
                Math.Max(0, Math.Min(255, color.B + offset)));
        }
    }
}
