/*
 * A flat picture button that draws its bitmap centred at its own size over a translucent highlight
 * fill, shown while the mouse is over it or while a Toggle button is pressed. Mouse enter and
 * leave set mouseOver, a click flips pressed in Toggle mode only, and each of these, like a new
 * bitmap, calls Invalidate so OnPaint redraws from the fields.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MailClient.UI.Controls
{
    /// <summary>
    /// A flat picture button: PushOnly clicks, Toggle also stays pressed until clicked again.
    /// The picture is drawn in the middle, on a lighter background while the mouse is over it.
    /// </summary>
    public class controlButton : Control
    {
        public enum ButtonType
        {
            PushOnly,
            Toggle
        }

        private Bitmap bitmapSource;
        private ButtonType type = ButtonType.PushOnly;
        private bool pressed;
        private bool mouseOver;

        public controlButton()
        {
            // Double buffering with all painting in WM_PAINT stops flicker between the fill and
            // the bitmap, and ResizeRedraw repaints the whole control on resize so the bitmap
            // stays centred.
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor, true);
        }

        public Bitmap BitmapSource
        {
            get { return bitmapSource; }
            set
            {
                bitmapSource = value;
                Invalidate();
            }
        }

        public ButtonType Type
        {
            get { return type; }
            set { type = value; }
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            mouseOver = true;
            Invalidate();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            mouseOver = false;
            Invalidate();
            base.OnMouseLeave(e);
        }

        protected override void OnClick(EventArgs e)
        {
            if (type == ButtonType.Toggle)
            {
                pressed = !pressed;
                Invalidate();
            }
            base.OnClick(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (mouseOver || pressed)
            {
                // Pressed wins over hover: alpha 90 when pressed, else 50.
                using (SolidBrush brush = new SolidBrush(Color.FromArgb(pressed ? 90 : 50, SystemColors.Highlight)))
                {
                    e.Graphics.FillRectangle(brush, ClientRectangle);
                }
            }
            if (bitmapSource != null)
            {
                // Offsets halve the spare room: a 24-pixel button with a 16-pixel bitmap draws it
                // at 4, 4; a larger bitmap gets a negative offset and is cut at the edges.
                e.Graphics.DrawImage(bitmapSource, (Width - bitmapSource.Width) / 2, (Height - bitmapSource.Height) / 2, bitmapSource.Width, bitmapSource.Height);
            }
        }
    }
}
