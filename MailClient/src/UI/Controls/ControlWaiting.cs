/*
 * Draws the loading bitmap from the resources, centred vertically and either centred or at the
 * left horizontally. ImageAnimator drives the animation: showing the control registers
 * OnFrameChanged, and hiding or disposing it unregisters it. Each frame change invalidates the
 * control, and OnPaint advances the bitmap to the current frame before drawing it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MailClient.UI.Controls
{
    /// <summary>
    /// Shows the animated loading picture while something loads, at the left or in the middle
    /// of the control. The animation runs only while the control is visible.
    /// </summary>
    public class ControlWaiting : UserControl
    {
        public enum ImageAlignmentType
        {
            Left,
            Center
        }

        private readonly Bitmap bmp;
        private ImageAlignmentType imageAlignment = ImageAlignmentType.Center;
        /// <summary>
        /// True while OnFrameChanged is registered with ImageAnimator, so Animate and StopAnimate
        /// calls stay paired.
        /// </summary>
        private bool animating;

        public ControlWaiting()
        {
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            this.DoubleBuffered = true;
            this.BackColor = Color.White;
            this.Size = new Size(32, 32);

            bmp = global::MailClient.Properties.Resources.loading;
        }

        public ImageAlignmentType ImageAlignment
        {
            get { return imageAlignment; }
            set
            {
                imageAlignment = value;
                Invalidate();
            }
        }

        private void OnFrameChanged(object o, EventArgs e)
        {
            // Frame ticks while the control is hidden or disposed cause no repaint.
            if (this.Visible && !this.IsDisposed)
            {
                this.Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (bmp == null)
            {
                return;
            }

            // Moves the bitmap to its current frame; without this the first frame would be drawn
            // every time.
            ImageAnimator.UpdateFrames(bmp);
            // Example: client height 32 and bitmap height 16 give y 8. A taller bitmap gives a
            // negative y and is clipped.
            int y = (this.ClientSize.Height - bmp.Height) / 2;
            int x = imageAlignment == ImageAlignmentType.Center ? (this.ClientSize.Width - bmp.Width) / 2 : 0;
            e.Graphics.DrawImage(bmp, new Point(x, y));
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            setAnimation(this.Visible);
        }

        private void setAnimation(bool on)
        {
            // Skips a request that matches the current state, so the handler is never registered
            // twice. An image with a single frame is never registered.
            if (bmp == null || on == animating || !ImageAnimator.CanAnimate(bmp))
            {
                return;
            }
            animating = on;
            if (on)
            {
                ImageAnimator.Animate(bmp, OnFrameChanged);
            }
            else
            {
                ImageAnimator.StopAnimate(bmp, OnFrameChanged);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unregistering here stops ImageAnimator from calling into a disposed control.
                setAnimation(false);
            }
            base.Dispose(disposing);
        }
    }
}
