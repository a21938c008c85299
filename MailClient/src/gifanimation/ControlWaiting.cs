using System;
using System.Drawing;
using System.Windows.Forms;

namespace gifanimation
{

    /// <summary>
    /// Draws the loading resource and lets ImageAnimator drive its frames only while the control is
    /// visible.
    /// </summary>
    public class ControlWaiting : UserControl
    {

        private System.ComponentModel.IContainer components;
        private Bitmap bmp;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ControlWaiting
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.White;
            this.DoubleBuffered = true;
            this.Name = "ControlWaiting";
            this.Size = new System.Drawing.Size(32, 32);
            this.VisibleChanged += new System.EventHandler(this.ControlWaiting_VisibleChanged);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.ControlWaiting_Paint);
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the ControlWaiting class.
        /// </summary>
        public ControlWaiting()
        {
            //
            // Required for Windows Form Designer support
            //
            this.InitializeComponent();

            bmp = global::MailClient.Properties.Resources.loading;

            this.Paint += new System.Windows.Forms.PaintEventHandler(this.ControlWaiting_Paint);
        }

        /// <summary>
        /// ImageAnimator calls this when the next frame is due. It only invalidates, so the frame
        /// is advanced in Paint, not here.
        /// </summary>
        private void OnFrameChanged(object o, EventArgs e)
        {
            if (this.Visible)
            {
                this.Invalidate();
            }
        }

        private void ControlWaiting_Paint(object sender, PaintEventArgs e)
        {
            if (this.Visible)
            {
                // Moves bmp to its current frame before drawing. Without this, every repaint would
                // draw the same frame.
                ImageAnimator.UpdateFrames();

                // Position comes from the control's own size and a fixed 32 by 32 image, which matches
                // the control's designer size.
                e.Graphics.DrawImage(bmp, new Point((this.ClientSize.Width - 32) / 2, (this.ClientSize.Height - 32) / 2));

            }
        }

        /// <summary>
        /// Animation starts and stops with visibility, so OnFrameChanged is not called while
        /// hidden. StopAnimate needs the same handler as Animate to detach it.
        /// </summary>
        private void ControlWaiting_VisibleChanged(object sender, EventArgs e)
        {
            if (this.Visible)
            {
                ImageAnimator.Animate(bmp, OnFrameChanged);
            }
            else
            {
                ImageAnimator.StopAnimate(bmp, OnFrameChanged);
            }
        }

    }//class

}//ns
