/*
 * A control that draws one image scaled into the area inside its padding. The image is either
 * placed by ImageAlign or, with AutoSizing, the control resizes itself around the scaled image.
 * Resize and padding changes recompute paddingRect, OnLayout turns paddingRect and the image into
 * imageRect, and OnPaint only draws imageRect. The Image and ImageAlign setters call PerformLayout
 * before Invalidate, so imageRect is current when the repaint happens.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MailClient.UI.Controls
{
    public class AdvancedPictureBox : Control
    {
        private bool autoSize;
        private System.Drawing.Image image;
        private Rectangle imageRect;
        private Rectangle paddingRect;
        /// <summary>
        /// True while OnResize is running setSize; it blocks re-entry, because setSize's own Width
        /// and Height changes raise more resizes.
        /// </summary>
        private bool settingSize;

        private ContentAlignment imageAlign = ContentAlignment.TopLeft;

        public bool AutoSizing
        {
            get
            {
                return autoSize;
            }
            set
            {
                this.autoSize = value;
                PerformLayout();
                setSize();
            }
        }

        public System.Drawing.Image Image
        {
            get
            {
                return image;
            }
            set
            {
                image = value;
                PerformLayout();
                Invalidate();
            }
        }

        public ContentAlignment ImageAlign
        {
            get
            {
                return imageAlign;
            }
            set
            {
                this.imageAlign = value;
                PerformLayout();
                Invalidate();
            }
        }

        public AdvancedPictureBox()
            :base()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.UserPaint, true);
        }

        #region Events

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // Nothing is drawn when there is no image or when layout left the rectangle empty;
            // OnLayout sets it empty whenever the image is null.
            if(image == null || imageRect == Rectangle.Empty)
                return;

            e.Graphics.DrawImage(image, imageRect);
        }

        protected override void OnResize(EventArgs e)
        {
            getPaddingRect();

            // setSize changes Width and Height, which raises OnResize again. The settingSize flag
            // makes that nested call skip resizing, so it does not recurse.
            if(autoSize && !settingSize)
            {
                settingSize = true;
                setSize();
                settingSize = false;
            }

            base.OnResize(e);
        }

        protected override void OnPaddingChanged(EventArgs e)
        {
            getPaddingRect();

            base.OnPaddingChanged(e);
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);

            if(image == null)
            {
                imageRect = Rectangle.Empty;
                return;
            }

            // The size comes from PaintUtils.GetScaledImageSize for the image within the padded
            // area; the branches below only decide where to place it.
            Size scaled = PaintUtils.GetScaledImageSize(image.Size, paddingRect.Size);

            if(autoSize)
            {
                // In auto-size mode the control is sized around the image, so the image sits at
                // the padded top-left and ImageAlign is ignored.
                imageRect = new Rectangle(paddingRect.Location, scaled);
                return;
            }

            Point offset = Point.Empty;
            // Centred cases split the spare space with integer division; for example, a padded
            // width of 101 and an image width of 50 give x = Left + 25. Right and bottom cases
            // subtract the image size from Right or Bottom. A value not listed here leaves the
            // offset at (0,0), the control's corner rather than the padded one.
            switch(imageAlign)
            {
                case ContentAlignment.BottomCenter:
                    offset = new Point(paddingRect.Left + (paddingRect.Width - scaled.Width) / 2, paddingRect.Bottom - scaled.Height);
                    break;

                case ContentAlignment.BottomLeft:
                    offset = new Point(paddingRect.Left, paddingRect.Bottom - scaled.Height);
                    break;

                case ContentAlignment.BottomRight:
                    offset = new Point(paddingRect.Right - scaled.Width, paddingRect.Bottom - scaled.Height);
                    break;

                case ContentAlignment.MiddleCenter:
                    offset = new Point(paddingRect.Left + (paddingRect.Width - scaled.Width) / 2, paddingRect.Top + (paddingRect.Height - scaled.Height) / 2);
                    break;

                case ContentAlignment.MiddleLeft:
                    offset = new Point(paddingRect.Left, paddingRect.Top + (paddingRect.Height - scaled.Height) / 2);
                    break;

                case ContentAlignment.MiddleRight:
                    offset = new Point(paddingRect.Right - scaled.Width, paddingRect.Top + (paddingRect.Height - scaled.Height) / 2);
                    break;

                case ContentAlignment.TopCenter:
                    offset = new Point(paddingRect.Left + (paddingRect.Width - scaled.Width) / 2, paddingRect.Top);
                    break;

                case ContentAlignment.TopLeft:
                    offset = paddingRect.Location;
                    break;

                case ContentAlignment.TopRight:
                    offset = new Point(paddingRect.Right - scaled.Width, paddingRect.Top);
                    break;
            }

            imageRect = new Rectangle(offset, scaled);
        }

        #endregion

        #region Private Functions

        private void getPaddingRect()
        {
            // The client size minus padding on each side; for example, width 100 with left and
            // right padding of 5 gives x 5 and width 90. If the padding is larger than the
            // control, the width or height comes out negative.
            paddingRect = new Rectangle(Padding.Left, Padding.Top, Width - Padding.Left - Padding.Right, Height - Padding.Top - Padding.Bottom);
        }

        private void setSize()
        {
            if(image == null)
                return;

            // Scaling is bounded by MaximumSize where it is set. A 0 in either dimension means no
            // maximum in that dimension and falls back to the current Width or Height.
            Size scaled = PaintUtils.GetScaledImageSize(image.Size, new Size(MaximumSize.Width == 0 ? Width : MaximumSize.Width, MaximumSize.Height == 0 ? Height : MaximumSize.Height));

            // Padding is added back so the scaled image exactly fills the padded area after the
            // resize.
            Width = Padding.Left + Padding.Right + scaled.Width;
            Height = Padding.Top + Padding.Bottom + scaled.Height;
        }

        #endregion
    }
}
