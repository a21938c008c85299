/*
 * Draws and tracks a bitmap button that is not a Windows Forms control. A host control forwards
 * its mouse events to MouseDown, MouseMove and MouseUp, calls Paint from its own painting, and
 * listens to NeedRefresh and Click. The source bitmap is a horizontal strip of equally wide
 * frames, two or three depending on Type, and the current ButtonState picks which frame is drawn
 * into the Location/Size rectangle. That same rectangle is the hit area for all mouse handling, so
 * Size must be set before the button can be seen or clicked.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace MailClient.UI.Controls
{
    /// <summary>
    /// Buttons with bitmaps... Glyph buttons.
    /// </summary>
    public class controlFocuslessButton
    {
        #region Types

        /// <summary>
        /// Simple button events handler.
        /// </summary>
        public event EventHandler NeedRefresh;
        /// <summary>
        /// Raised from MouseUp when a press ends inside the button; no NeedRefresh is raised then,
        /// even though the state moves to Highlighted.
        /// </summary>
        public event EventHandler Click;

        /// <summary>
        /// Type of the button. 
        /// 
        /// a) push and highlight (pressed, highlight, normal)
        /// b) push only (pressed, normal)
        /// c) highlight only.
        /// </summary>
        public enum ButtonType
        {
            /// <summary>
            /// Two frames: Normal, then one frame shared by Highlighted and Pushed.
            /// </summary>
            HighlightOnly,
            /// <summary>
            /// Two frames: Normal and Pushed; Highlighted still shows the Normal frame.
            /// </summary>
            PushOnly,
            /// <summary>
            /// Three frames, in the order Normal, Highlighted, Pushed.
            /// </summary>
            PushAndHighlight
        }

        /// <summary>
        /// Simple button state.
        /// </summary>
        public enum ButtonState
        {
            Normal,
            Highlighted,
            Pushed
        }

        #endregion /*Types  */

        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public controlFocuslessButton()
        {
            this.buttonState = ButtonState.Normal;
            this.location = new Point(0, 0);
            this.size = new Size(0,0);
        }

        /// <summary>
        /// Another used constructor with a button bitmap.
        /// </summary>
        /// <param name="bitmap">Entire source bitmap.</param>
        public controlFocuslessButton(Bitmap bitmap)
        {
            this.buttonState = ButtonState.Normal;
            this.location = new Point(0, 0);
            this.size = new Size(0,0);
            
            // The frame width is computed at once with the default PushOnly type, and setting Type
            // afterwards recomputes it; e.g. a 120-pixel strip gives 60, then 40 after switching
            // to PushAndHighlight.
            this.bitmapSource = bitmap;

            // Calculate other stuffs too
            calculateRealWidth();
        }
        #endregion /* Constructors */

        #region Properties

        /// <summary>
        /// Button type.
        /// </summary>
        public ButtonType Type
        {
            set
            {
                this.type = value;
                // Recomputed here because the number of frames in the strip depends on the type.
                calculateRealWidth();
            }
            get
            {
                return type;
            }
        }

        /// <summary>
        /// PushOnly is the default, so a bitmap is read as two frames unless Type is changed.
        /// </summary>
        private ButtonType type = ButtonType.PushOnly;

        /// <summary>
        /// Actual button state.
        /// </summary>
        public ButtonState ActualButtonState
        {
            get
            {
                return this.buttonState;
            }
        }

        /// <summary>
        /// Button location.
        /// </summary>
        public Point Location
        {
            get
            {
                return this.location;
            }
            set
            {
                this.location = value;
            }
        }

        /// <summary>
        /// Button size.
        /// </summary>
        public Size Size
        {
            get
            {
                return this.size;
            }
            set
            {
                this.size = value;
            }
        }

        /// <summary>
        /// Is the button visible?
        /// </summary>
        public bool Visible
        {
            get
            {
                return this.visible;
            }
            set
            {
                this.visible = value;
            }
        }

        /// <summary>
        /// Custom data, set by calling module.
        /// </summary>
        public Object Tag
        {
            get
            {
                return tag;
            }
            set
            {
                tag = value;
            }
        }

        #endregion /* Properties */

        #region Private methods

        /// <summary>
        /// Divides the strip width by the frame count with integer division, so a width of 100 with
        /// three frames gives 33 and the last pixel column is never drawn. With no bitmap it
        /// returns at once and leaves realWidth as it was.
        /// </summary>
        private void calculateRealWidth()
        {
            if (this.bitmapSource == null)
            {
                return;
            }

            if (this.type == ButtonType.PushAndHighlight)
            {
                this.realWidth = this.bitmapSource.Size.Width/3;
            }
            else
            {
                this.realWidth = this.bitmapSource.Size.Width/2;
            }
        }
        #endregion /* Private methods */
        #region Public methods

        /// <summary>
        /// Reset the button (state changes to Normal).
        /// </summary>
        public void Reset()
        {
            // Only the state changes and no NeedRefresh is raised, so the host must repaint to
            // show the Normal frame.
            this.buttonState = ButtonState.Normal;
        }

        /// <summary>
        /// Paint button to a graphics.
        /// </summary>
        public void Paint(Graphics g)
        {
            int index = 0;

            // Nothing is drawn without a bitmap or while Visible is false, which is its value
            // until the host sets it.
            if (this.bitmapSource != null && Visible)
            {

                // Maps type and state to a frame index into the strip; the ButtonType members give
                // the frame order for each type.
                switch (this.type)
                {
                    case ButtonType.HighlightOnly:
                        switch (this.buttonState)
                        {
                            case ButtonState.Normal:
                                index = 0;
                                break;
                            case ButtonState.Pushed:
                                index = 1;
                                break;
                            case ButtonState.Highlighted:
                                index = 1;
                                break;
                        }
                        break;

                    case ButtonType.PushOnly:
                        switch (this.buttonState)
                        {
                            case ButtonState.Normal:
                                index = 0;
                                break;
                            case ButtonState.Pushed:
                                index = 1;
                                break;
                            case ButtonState.Highlighted:
                                index = 0;
                                break;
                        }
                        break;

                    case ButtonType.PushAndHighlight:
                        switch (this.buttonState)
                        {
                            case ButtonState.Normal:
                                index = 0;
                                break;
                            case ButtonState.Pushed:
                                index = 2;
                                break;
                            case ButtonState.Highlighted:
                                index = 1;
                                break;
                        }
                        break;
                }

                // The chosen frame, a realWidth-wide column of the full bitmap height, is scaled
                // into the Location/Size rectangle; e.g. with realWidth 30, frame 2 is read from x
                // 60 to 90.
                g.DrawImage(this.bitmapSource,
                               new RectangleF(this.location.X, this.location.Y, this.size.Width, this.size.Height),
                               new RectangleF(index*this.realWidth, 0, this.realWidth, this.bitmapSource.Height), 
                               GraphicsUnit.Pixel);
            }
        }

        /// <summary>
        /// Mouse is down.
        /// </summary>
        public void MouseDown(Object sender, MouseEventArgs e)
        {
            // A second press while already Pushed is ignored, and only the left button inside the
            // rectangle pushes it.
            if (buttonState != ButtonState.Pushed)
            {
                if (e.Button == MouseButtons.Left)
                {
                    Rectangle r = new Rectangle(Location, Size);
                    if (r.Contains(e.Location))
                    {
                        buttonState = ButtonState.Pushed;

                        NeedRefresh(this, null);
                    }
                }
            }
        }


        /// <summary>
        /// Mouse is up.
        /// </summary>
        public void MouseUp(Object sender, MouseEventArgs e)
        {
            // Release only matters after a press that began on this button; releasing outside
            // cancels back to Normal without raising Click.
            if (buttonState == ButtonState.Pushed)
            {
                Rectangle r = new Rectangle(Location, Size);
                if (r.Contains(e.Location))
                {
                    buttonState = ButtonState.Highlighted;
                    Click(this, null);
                }
                else
                {
                    buttonState = ButtonState.Normal;
                    NeedRefresh(this, null);
                }
            }
        }


        /// <summary>
        /// Mouse is moving over button.
        /// </summary>
        public void MouseMove(Object sender, MouseEventArgs e)
        {
            Rectangle r = new Rectangle(Location, Size);

            // Hover toggles only between Normal and Highlighted; a Pushed button keeps its state
            // while the mouse moves, even out of the rectangle, until MouseUp.
            if ((buttonState == ButtonState.Normal) && r.Contains(e.Location))
            {
                buttonState = ButtonState.Highlighted;
                
                NeedRefresh(this, null);
                return;
            }

            if (buttonState == ButtonState.Highlighted && !r.Contains(e.Location))
            {
                buttonState = ButtonState.Normal;
                
                NeedRefresh(this, null);
                return;
            }
        }
        #endregion /* Public methods */

        #region Private members

        private ButtonState buttonState;

        private Bitmap bitmapSource;

        /// <summary>
        /// Width in pixels of one frame of bitmapSource, set by calculateRealWidth; it stays 0
        /// until a bitmap is given.
        /// </summary>
        private int realWidth;

        private Point location;

        private Size size;

        private bool visible;

        private Object tag;

        #endregion
    }
}
