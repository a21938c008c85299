/*
 * A custom-painted control that looks like a tool strip button: a main area with an optional image
 * and text, plus a drop-down strip along the right edge while a context menu is attached. Mouse
 * handlers set the mouseOver and mouseDown flags, and OnPaint reads them to choose a hover,
 * pressed or checked color. A left press in the right-hand strip raises DropDownClicked and shows
 * the menu. A press elsewhere may toggle IsChecked and raises ButtonClicked. While AutoSizing is
 * on, changes to Style, the menu or Text recompute Width through setWidth. Colors come from the
 * professional tool strip renderer until a color property is set, which turns UseSystemColors off.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MailClient.UI.Controls
{
    [DefaultEvent("ButtonClicked")]
    public class ToolStripLookButton : Control
    {
        /// <summary>
        /// Pixel width of the drop-down strip at the right edge, shared by painting, hit testing in
        /// OnMouseDown and the width computed in setWidth.
        /// </summary>
        const int DROP_DOWN_WIDTH = 12;
        const int PADDING = 3;
        
        #region Properties
        ToolTip toolTip;

        Image image;

        public Image Image
        {
            get { return image; }
            set { image = value; Invalidate(); }
        }

        Color borderColor;

        public Color BorderColor
        {
            get { return borderColor; }
            // The field is assigned before UseSystemColors is turned off, and turning it off does
            // not reload renderer colors, so the custom value is kept. Setting UseSystemColors
            // back to true overwrites all four custom colors.
            set { borderColor = value; UseSystemColors = false; }
        }

        Color selectedBackColor;

        public Color SelectedBackColor
        {
            get { return selectedBackColor; }
            set { selectedBackColor = value; UseSystemColors = false; }
        }

        Color checkedBackColor;

        public Color CheckedBackColor
        {
            get { return checkedBackColor; }
            set { checkedBackColor = value; UseSystemColors = false; }
        }

        Color pressedBackColor;

        public Color PressedBackColor
        {
            get { return pressedBackColor; }
            set { pressedBackColor = value; UseSystemColors = false; }
        }

        public enum DisplayStyle
        {
            Image,
            Text,
            ImageAndText
        }

        DisplayStyle displayStyle = DisplayStyle.ImageAndText;

        public DisplayStyle Style
        {
            get { return displayStyle; }
            // With AutoSizing off the setter neither resizes nor repaints, so the new style
            // appears at the next paint.
            set
            {
                displayStyle = value;
                if (autoSize)
                {
                    setWidth();
                    Invalidate();
                }
            }
        }

        public enum Alignment
        {
            ImageBeforeText,
            TextBeforeImage,
        }

        Alignment imageAlignment = Alignment.ImageBeforeText;

        public Alignment ImageAlignment
        {
            get { return imageAlignment; }
            set { imageAlignment = value; Invalidate(); }
        }

        ContextMenuStrip dropDownContextMenu;

        public ContextMenuStrip DropDownContextMenu
        {
            get { return dropDownContextMenu; }
            // Attaching or removing a menu adds or removes the DROP_DOWN_WIDTH strip from the
            // autosized width.
            set
            {
                dropDownContextMenu = value;
                if (autoSize)
                {
                    setWidth();
                    Invalidate();
                }
            }
        }

        bool useSystemColors = true;

        public bool UseSystemColors
        {
            get { return useSystemColors; }
            set
            {
                useSystemColors = value;
                // Turning system colors on reloads the renderer colors and discards custom ones.
                // Turning them off keeps the current values, so only a repaint follows.
                if(useSystemColors)
                    applySystemColors();
                Invalidate();
            }
        }
        [DefaultValue(false)]
        public bool CheckOnClick
        {
            get { return checkOnClick; }
            set { checkOnClick = value; }
        }

        [DefaultValue(false)]
        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                // CheckedChanged is raised only on a real change. Assigning the current value does
                // nothing.
                if (isChecked != value)
                {
                    isChecked = value;
                    Invalidate();
                    OnCheckedChanged(EventArgs.Empty);
                }
            }
        }

        bool autoSize = true;

        public bool AutoSizing
        {
            get { return autoSize; }
            set
            {
                // Turning autosizing off keeps the current Width. Turning it on resizes at once.
                autoSize = value;
                if (autoSize)
                {
                    setWidth();
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Box that images are scaled into while keeping their aspect ratio. The setter neither
        /// resizes nor repaints.
        /// </summary>
        private Size imageSize = new Size(16, 16);

        public Size ImageSize
        {
            get { return imageSize; }
            set { imageSize = value; }
        }

        private string toolTipText;
        [System.ComponentModel.Localizable(true)]
        public string ToolTipText
        {
            get { return toolTipText; }
            set
            {
                toolTipText = value;

                // Before the first mouse enter no ToolTip exists. The text is only stored here and
                // is applied when OnMouseEnter creates the tooltip.
                if(toolTip != null)
                    toolTip.SetToolTip(this, toolTipText);
            }
        }
        #endregion
        #region Events

        public event EventHandler ButtonClicked;
        public event EventHandler DropDownClicked;
        public event EventHandler CheckedChanged;

        protected virtual void OnDropDownClicked(EventArgs e)
        {
            if (DropDownClicked != null)
                DropDownClicked(this, e);
        }
        protected virtual void OnButtonClicked(EventArgs e)
        {
            if (ButtonClicked != null)
                ButtonClicked(this, e);
        }
        protected virtual void OnCheckedChanged(EventArgs e)
        {
            if (CheckedChanged != null)
                CheckedChanged(this, e);
        }

        #endregion

        /// <summary>
        /// mouseDown is set only by a left press in the main area, never by a press in the
        /// drop-down strip. mouseOver is true between mouse enter and mouse leave.
        /// </summary>
        bool mouseDown;
        bool mouseOver;

        bool checkOnClick;
        bool isChecked;

        public ToolStripLookButton()
        {
            // Layout depends on both Width and Height, so any resize must repaint.
            // SupportsTransparentBackColor must be set before BackColor is given
            // Color.Transparent, or WinForms rejects that color.
            SetStyle(ControlStyles.ResizeRedraw, true);

            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);

            BackColor = Color.Transparent;

            applySystemColors();
            Height = 22;
        }

        protected override void Dispose(bool disposing)
        {
            // The tooltip exists only if the mouse has entered the control at least once.
            if(toolTip != null)
                toolTip.Dispose();

            base.Dispose(disposing);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            bool hasDropDown = dropDownContextMenu != null;

            if (Enabled)
            {
                // The fill and border are drawn only while enabled and either hovered or checked.
                // Otherwise the transparent background shows through.
                if (mouseOver || isChecked)
                {
                    // Precedence is pressed, then checked without hover, then selected. For
                    // example, checked and hovered without a press gives selectedBackColor.
                    // Checked and not hovered gives checkedBackColor. Any press gives
                    // pressedBackColor.
                    Color color = selectedBackColor;
                    if (isChecked && !mouseOver)
                        color = checkedBackColor;

                    if (mouseDown)
                        color = pressedBackColor;

                    Rectangle backgroundArea = ClientRectangle;

                    // A press in the main area of a button with a menu leaves the strip in the
                    // selected color. The pressed color then fills only the main area, which is 12
                    // pixels narrower.
                    if (hasDropDown && mouseDown)
                    {
                        using (SolidBrush backBrush = new SolidBrush(SelectedBackColor))
                            e.Graphics.FillRectangle(backBrush, new Rectangle(Width - DROP_DOWN_WIDTH, 0, DROP_DOWN_WIDTH, Height));

                        backgroundArea.Width = backgroundArea.Width - DROP_DOWN_WIDTH;
                    }

                    using (SolidBrush backBrush = new SolidBrush(color))
                        e.Graphics.FillRectangle(backBrush, backgroundArea);

                    using (Pen borderPen = new Pen(this.borderColor, 1.0f))
                    {
                        // The rectangle is shrunk by one pixel because DrawRectangle with a
                        // 1-pixel pen draws one pixel past the given size. Without this the right
                        // and bottom edges would fall outside the control.
                        Rectangle r = new Rectangle(0, 0, Width - 1, Height - 1);
                        e.Graphics.DrawRectangle(borderPen, r);
                        
                        if(hasDropDown)
                            e.Graphics.DrawLine(borderPen, Width - DROP_DOWN_WIDTH, 0, Width - DROP_DOWN_WIDTH, Height - 1);
                    }
                }
            }
            if (hasDropDown)
            {
                // The arrow is drawn in every state, grayed when disabled. With Width 60 and
                // Height 22 its corners are (52,10), (57,10) and (54,13).
                using (SolidBrush forebrush = new SolidBrush(Enabled ? ForeColor : SystemColors.GrayText))
                    e.Graphics.FillPolygon(forebrush, new Point[] {
                    new Point(Width - 6 - 2, Height / 2 - 1),
                    new Point(Width - 6 + 3, Height / 2 - 1),
                    new Point(Width - 6, Height / 2 + 2)
                });
            }

            if (image != null && Style != DisplayStyle.Text)
            {
                int imageStart = 0;
                // In Image style the image is centered in the space left of the strip. For
                // example, Width 40 with a menu and a 16-pixel box gives (40-12-16)/2 = 6. With
                // text after the image it sits 3 pixels in. With text before it, it sits 3 pixels
                // short of the strip or the right edge.
                if (Style == DisplayStyle.Image)
                    //Center the image
                    imageStart = (hasDropDown ? Width - DROP_DOWN_WIDTH - imageSize.Width : Width - imageSize.Width) / 2;
                else if (imageAlignment == Alignment.ImageBeforeText)
                    imageStart = 3;
                else
                    imageStart = (hasDropDown ? Width - DROP_DOWN_WIDTH - imageSize.Width - 3 : Width - imageSize.Width - 3);

                // Each ratio compares the real image size with the box. The larger ratio marks the
                // limiting side, which fills the box, and the other side is divided by the same
                // ratio. For example, a 32x16 image in a 16x16 box has ratios 2 and 1, so it is
                // drawn 16x8. Equal ratios fill the whole box.
                float aspectRatio = (float)image.Width / (float)imageSize.Width;
                float aspectRatioY = (float)image.Height / (float)imageSize.Height;

                int adjustedWidth = aspectRatioY > aspectRatio ? (int)(image.Width / aspectRatioY) : imageSize.Width;
                int adjustedHeight = aspectRatio > aspectRatioY ? (int)(image.Height / aspectRatio) : imageSize.Height;

                // The scaled image is centered horizontally in the box, and the box is centered
                // vertically in the control: (22-16)/2 = 3.
                Rectangle r = new Rectangle(imageStart + (imageSize.Width - adjustedWidth) / 2,
                    (Height - imageSize.Height) / 2, adjustedWidth, adjustedHeight);
                e.Graphics.DrawImage(image, r);
            }

            {
                // Text gets a 3-pixel margin on each side. A menu removes 13 more pixels, the
                // strip plus the separator line. In ImageAndText style the image width plus one is
                // removed, and the area moves right when the image comes first. For example, Width
                // 80, no menu and image first gives X = 20 and Width = 57.
                Rectangle textArea = new Rectangle(3, 0, Width - 6, Height);

                if (hasDropDown)
                    textArea.Width -= DROP_DOWN_WIDTH + 1;

                if (Style == DisplayStyle.ImageAndText)
                {
                    if (imageAlignment == Alignment.ImageBeforeText)
                        textArea.X += imageSize.Width + 1;

                    textArea.Width -= imageSize.Width + 1;
                }

                // Text is drawn for both text styles even when no image is set.
                if (Style != DisplayStyle.Image)
                    TextRenderer.DrawText(e.Graphics, Text, Font, textArea,
                        Enabled ? ForeColor : SystemColors.GrayText, TextFormatFlags.VerticalCenter);

            }
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            mouseOver = true;
            Invalidate();

            //Setup the tooltip lazily
            if (toolTip == null)
            {
                toolTip = new ToolTip();
                toolTip.SetToolTip(this, toolTipText);
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            mouseOver = false;
            // This relies on OnMouseEnter having already run, since the tooltip is created there.
            toolTip.Hide(this);
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left)
            {
                // The same strip that OnPaint fills and separates, so a press lands where the
                // arrow is drawn.
                Rectangle dropDownArea = new Rectangle(Width - DROP_DOWN_WIDTH, 0, DROP_DOWN_WIDTH, Height);
                if (dropDownContextMenu != null && dropDownArea.Contains(e.Location))
                {
                    OnDropDownClicked(EventArgs.Empty);
                    // DropDownClicked handlers run before the menu appears, and the menu opens
                    // just below the control's left edge.
                    dropDownContextMenu.Show(this, 0, Height);
                }
                else
                {
                    mouseDown = true;
                    // A toggle raises CheckedChanged before ButtonClicked, and both fire on press,
                    // not on release.
                    if (checkOnClick)
                        IsChecked = !IsChecked;

                    OnButtonClicked(EventArgs.Empty);
                }
                Invalidate();
            }
        }
        
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // Any mouse up clears the pressed state, whichever area was pressed.
            mouseDown = false;
            Invalidate();
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            if (autoSize)
                setWidth();
            Invalidate();
        }

        /// <summary>
        /// The width is the content width plus 6 pixels of padding, plus DROP_DOWN_WIDTH when a
        /// menu is attached. For example, 50-pixel text with a 16-pixel image in ImageAndText style
        /// gives 72, or 84 with a menu. Height is not changed.
        /// </summary>
        private void setWidth()
        {
            
            int newWidth = 0;

            if (Style == DisplayStyle.ImageAndText)
            {
                Size textSize = TextRenderer.MeasureText(Text, Font);
                newWidth = textSize.Width + imageSize.Width + 6;
            }
            else if (Style == DisplayStyle.Image)
            {
                newWidth = imageSize.Width + 6;
            }
            else if (Style == DisplayStyle.Text)
            {
                newWidth = TextRenderer.MeasureText(Text, Font).Width + 6;
            }

            if (dropDownContextMenu != null)
                newWidth += DROP_DOWN_WIDTH;

            Width = newWidth;
        }

        private void applySystemColors()
        {
            // The flat fills use the middle color of each renderer gradient.
            ToolStripProfessionalRenderer r = new ToolStripProfessionalRenderer();
            borderColor = r.ColorTable.ButtonSelectedBorder;
            selectedBackColor = r.ColorTable.ButtonSelectedGradientMiddle;
            pressedBackColor = r.ColorTable.ButtonPressedGradientMiddle;
            checkedBackColor = r.ColorTable.ButtonCheckedGradientMiddle;
        }
    }
}
