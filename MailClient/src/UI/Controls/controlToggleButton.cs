using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MailClient.UI.Controls
{
    /// <summary>
    /// Two-state toggle button drawn from a bitmap holding both
    /// button images side by side.
    /// </summary>
    public class controlToggleButton : UserControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Basic buttonState Info
        /// </summary>
        private ButtonState buttonState;

        /// <summary>
        /// Holds the button bitmap
        /// </summary>
        private Bitmap bitmapSource;

        /// <summary>
        /// Holds the actual width of the button, since the
        /// bitmap has two buttons we need to calculate half the size.
        /// </summary>
        private int realWidth;

        /// <summary>
        /// Dispose method for the control
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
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
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Name = "controlToggleButton";
            this.Size = new System.Drawing.Size(32, 33);
            this.Load += new System.EventHandler(this.controlToggleButton_Load);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.controlToggleButton_MouseDown);
            this.MouseEnter += new System.EventHandler(this.controlToggleButton_MouseEnter);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.controlToggleButton_Paint);
            this.MouseLeave += new System.EventHandler(this.controlToggleButton_MouseLeave);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.controlToggleButton_MouseUp);
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Button toggling event, fired when the button has been toggled
        /// </summary>
        public event EventHandler Toggled;

        /// <summary>
        /// Source bitmap property, determines the bitmap source of
        /// the actual UI.
        /// </summary>
        public Bitmap BitmapSource {
            get { return bitmapSource; }
            set { bitmapSource = value; }
        }

        /// <summary>
        /// Initializes a new instance of the
        /// controlToggleButton class.
        /// </summary>
        public controlToggleButton() {
            // This call is required by the Windows Form Designer.
            InitializeComponent();
            // A click does not move keyboard focus onto this button.
            this.SetStyle(ControlStyles.Selectable, false);
            
            // Double buffering keeps the full-image redraw on each toggle from flickering.
            DoubleBuffered = true;
        }

        /// <summary>
        /// Load event, initializes the width to the actual button size,
        /// rather than the bitmap size since the bitmap holds two buttons.
        /// </summary>
        private void controlToggleButton_Load(object sender, EventArgs e) {
            // Each Load starts the button in the normal state, whatever state it had before.
            buttonState = ButtonState.Normal;

            // BitmapSource must be set before Load, since realWidth is only worked out here. For
            // example, a 64-pixel-wide bitmap gives 32; a 65-pixel one also gives 32, and its last
            // column is never drawn.
            if (bitmapSource != null) {
                // initialize width since width is now virtualWidth * 2
                realWidth = bitmapSource.Size.Width / 2;
            }
        }

        /// <summary>
        /// Paint event that performs the drawing of the control,
        /// It looks at the buttonState and uses the source to select the correct
        /// image from the source bitmap.
        /// </summary>
        private void controlToggleButton_Paint(object sender, PaintEventArgs e) {
            if (bitmapSource != null) {
                // The offset picks the half of the bitmap: 0 is the left image, 1 the right one.
                int offset = 0;
                switch (buttonState) {
                    case ButtonState.Normal:
                        offset = 0;
                        break;

                    case ButtonState.Toggled:
                        offset = 1;
                        break;
                }

                if (bitmapSource != null) {
                    // The destination is the left realWidth pixels of the control, drawn at the
                    // bitmap's full height. With realWidth 32 and offset 1, source columns 32 to
                    // 63 are drawn.
                    e.Graphics.DrawImage(
                        bitmapSource,
                        new RectangleF(0, 0, realWidth, bitmapSource.Height),
                        new RectangleF(offset * realWidth, 0, realWidth, bitmapSource.Height),
                        GraphicsUnit.Pixel);
                }
            }
        }

        /// <summary>
        /// Processes a dialog box key.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData) {
            return base.ProcessDialogKey (keyData);
        }

        /// <summary>
        /// Mouse down event, initiates a button state change, toggles the button
        /// </summary>
        private void controlToggleButton_MouseDown(object sender, MouseEventArgs e) {
            // The state flips on press, not on release, so each mouse down counts as one toggle.
            if (buttonState == ButtonState.Normal) {
                buttonState = ButtonState.Toggled;
            } else {
                buttonState = ButtonState.Normal;
            }

            // The event is raised after the state changes, so handlers see the new state. The
            // repaint follows after they return.
            if (Toggled != null) {
                Toggled(this, EventArgs.Empty);
            }

            this.Refresh();
        }

        public void Reset()
        {
            // This sets the state without raising Toggled or repainting. The normal image appears
            // at the next paint.
            buttonState = ButtonState.Normal;
        }
        /// <summary>
        /// Mouse up event, not used by the control.
        /// </summary>
        private void controlToggleButton_MouseUp(object sender, MouseEventArgs e) {
        }

        /// <summary>
        /// Mouse enter event, not used by the control.
        /// </summary>
        private void controlToggleButton_MouseEnter(object sender, EventArgs e) {
        }

        /// <summary>
        /// Mouse leave event, not used by the control.
        /// </summary>
        private void controlToggleButton_MouseLeave(object sender, EventArgs e) {
        }

        /// <summary>
        /// Nested enumeration type that defines the various button images
        /// </summary>
        private enum ButtonState {
            /// <summary>
            /// The order of the values matches the order of the images in the bitmap, left to
            /// right.
            /// </summary>
            Normal,
            Toggled,
        }
    }
}
