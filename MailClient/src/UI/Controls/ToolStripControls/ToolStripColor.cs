/*
 * A tool-strip drop-down button for picking a color. It shows the current color as a 16-pixel
 * preview image and opens a popup with a grid of preset swatches and a custom-color row. The
 * nested ColorPicker paints the swatches, tracks the hovered cell and raises an event on a swatch
 * click or a custom-color click. The button handles both by closing the popup and setting Color.
 * That syncs the picker, refreshes the image or defers it while the button is not available, and
 * raises ColorChanged. PanelDropDown hosts the picker inside the PopupWindowHelper, and
 * panel_Paint frames it.
 */
using System;
using System.Drawing;
using System.Drawing.Extended;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using MailClient.UI.Themes;
using System.Collections.Generic;

using MailClient.Resources.UI.Controls;

namespace MailClient.UI.Controls.ToolStripControls
{
    public class ToolStripColor: ToolStripDropDownButton
    {
        public event EventHandler<EventArgs> ColorChanged;

        /// <summary>
        /// Panel with one pixel of padding around a single child, leaving room for the frame lines
        /// drawn by panel_Paint.
        /// </summary>
        private class PanelDropDown : Panel
        {
            public PanelDropDown(Control control)
            {
                SetStyle(ControlStyles.ResizeRedraw, true);
                SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
                SetStyle(ControlStyles.AllPaintingInWmPaint, true);
                SetStyle(ControlStyles.Selectable, false);
                
                // The child sits at (1,1), inside the one-pixel frame.
                control.Margin = new Padding(1);
                control.Left = 1;
                control.Top = 1;
                
                SuspendLayout();
                BorderStyle = BorderStyle.None;
                BackColor = SystemColors.Window;
                Margin = Padding.Empty;
                Padding = new Padding(1);
                Dock = DockStyle.Fill;
                BackColor = SystemColors.Window;
                AutoSize = true;
                
                Controls.Add(control);
                
                ResumeLayout();
            }
        }

        /// <summary>
        /// Swatch grid of COLUMNS by ROWS cells, 14 pixels square with 4-pixel gaps, above a
        /// separator line and a clickable custom-color text row.
        /// </summary>
        private class ColorPicker : Control
        {
            private const int COLUMNS = 6;
            private const int ROWS = 2;
            private const int SPACE = 4;
            private const int RECT_SIZE = 14;

            /// <summary>
            /// The DefaultColors presets followed by Silver, laid out row by row in this order.
            /// </summary>
            private List<ColorPreset> colorPresets;

            /// <summary>
            /// Column and row of the swatch under the mouse, or -1 when the pointer is not over a
            /// swatch.
            /// </summary>
            int currentColorX = -1;
            int currentColorY = -1;

            private Color selectedColor;
                                    
            public Color SelectedColor
            {
                get { return selectedColor; }
                set
                {
                    // Only a real change raises the event and repaints. This stops the owner's
                    // Color setter and this event's handler from calling each other endlessly.
                    if (value != selectedColor)
                    {
                        selectedColor = value;

                        OnSelectedColorChanged(EventArgs.Empty);
                        Invalidate();
                    }
                }
            }

            public event EventHandler SelectedColorChanged;
            public event EventHandler CustomColorClicked;
            
            protected virtual void OnSelectedColorChanged(EventArgs e)
            {
                EventHandler temp = SelectedColorChanged;
                if (temp != null)
                    temp(this, e);
            }

            public ColorPicker()
            {
                colorPresets = new List<ColorPreset>();

                foreach (var color in ColorPreset.DefaultColors)
                    colorPresets.Add(new ColorPreset(color));
                colorPresets.Add(new ColorPreset(Color.Silver));

                SetStyle(ControlStyles.AllPaintingInWmPaint, true);
                SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
                SetStyle(ControlStyles.UserPaint, true);
                SetStyle(ControlStyles.ResizeRedraw, true);
                
                Padding = new Padding(5);
                
                // Width is 6*18 - 4 + 5 + 5 = 114. Height is 36 + 10 + 4 + 5 + 5 plus the font
                // height, which fits the grid, the separator and the custom-color row. Padding
                // must be set first because it feeds this.
                Size = new Size(
                    COLUMNS*(RECT_SIZE+SPACE) - SPACE + Padding.Right + Padding.Left, 
                    ROWS*(RECT_SIZE+SPACE) + 2*Padding.Top + SPACE + Padding.Bottom + Font.Height + 5);
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);

                var g = new ExtendedGraphics(e.Graphics);

                for (int i = 0; i < colorPresets.Count; i++)
                {
                    var preset = colorPresets[i];

                    // Cell origin from the row-major index; for example, i = 7 is row 1, column 1,
                    // which puts its origin at (23, 23).
                    int offsetY = (i / COLUMNS) * (RECT_SIZE+SPACE) + Padding.Left;
                    int offsetX = (i % COLUMNS) * (RECT_SIZE+SPACE) + Padding.Top;
                    // The fill is inset by one pixel so the outline drawn next surrounds it.
                    Rectangle rect = new Rectangle(offsetX+1, offsetY+1, RECT_SIZE-1, RECT_SIZE-1);

                    using (Brush b = new LinearGradientBrush(rect,
                        preset.ActiveBackgroundLeft,
                        preset.ActiveBackgroundRight,
                        45))
                        e.Graphics.FillRectangle(b, rect);

                    using (Pen pen = new Pen(preset.ActiveEventBorder))
                        if (preset.BaseColor == selectedColor || (i / COLUMNS == currentColorY && i % COLUMNS == currentColorX))
                            g.DrawRoundRectangle(pen, 
                                offsetX - 1, 
                                offsetY - 1, 
                                RECT_SIZE + 2, 
                                RECT_SIZE + 2, 
                                1.2f);
                        else
                            g.DrawRoundRectangle(pen, offsetX, offsetY, RECT_SIZE, RECT_SIZE, 1);
                }

                // The separator sits at y = 5 + 36 + 4 = 45, just below the grid.
                int offsetPosY = Padding.Top + ROWS*(RECT_SIZE+SPACE) + SPACE;
                e.Graphics.DrawLine(Pens.DarkGray, Padding.Left, offsetPosY, Width-Padding.Right, offsetPosY);
                // customColorRect is computed in OnLayout, so layout must have run before the text
                // lands in the right place.
                TextRenderer.DrawText(e.Graphics, ToolStripControls_base.CustomColor, Font, customColorRect, 
                    ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);

                // The custom-color row is boxed only while the mouse is over it.
                if (overCustomColorRect)
                    e.Graphics.DrawRectangle(Pens.DarkGray, customColorRect);
            }

            Rectangle customColorRect;
            bool overCustomColorRect;

            protected override void OnMouseMove(MouseEventArgs e)
            {
                base.OnMouseMove(e);

                int lastColorX = currentColorX;
                int lastColorY = currentColorY;
                currentColorX = -1;
                currentColorY = -1;

                // Points in the 4-pixel gaps give no column: e.X = 25 gives 20 % 18 = 2, which is
                // column 1, while e.X = 21 gives 16 % 18 = 16, which is a gap.
                if (e.X >= Padding.Left && e.X <= COLUMNS * (RECT_SIZE + SPACE) - SPACE + Padding.Left)
                    if ((e.X - Padding.Left) % (RECT_SIZE+SPACE) < RECT_SIZE)
                        currentColorX = (e.X-Padding.Left) / (RECT_SIZE+SPACE); 

                if (e.Y >= Padding.Top && e.Y <= ROWS * (RECT_SIZE + SPACE) - SPACE + Padding.Top)
                    if ((e.Y - Padding.Top) % (RECT_SIZE+SPACE) < RECT_SIZE)
                        currentColorY = (e.Y - Padding.Top) / (RECT_SIZE + SPACE);

                bool lastOverCustomColorRect = overCustomColorRect;
                overCustomColorRect = customColorRect.Contains(e.Location);

                // Repaints only when the hovered cell or the custom-row hover changes, not on
                // every mouse move.
                if (lastColorX != currentColorX || lastColorY != currentColorY || lastOverCustomColorRect != overCustomColorRect)
                    Invalidate();
            }

            protected override void OnMouseDown(MouseEventArgs e)
            {
                base.OnMouseDown(e);

                if (overCustomColorRect)
                {
                    if (CustomColorClicked != null)
                        CustomColorClicked(this, EventArgs.Empty);
                }
                else
                {
                    // Row-major index; 6 equals COLUMNS. Clicks on a gap, outside the grid or past
                    // the last preset select nothing.
                    int index = currentColorY * 6 + currentColorX;
                    if (currentColorX >= 0 && currentColorY >= 0 && index < colorPresets.Count)
                        SelectedColor = colorPresets[index].BaseColor;
                }
            }

            protected override void OnLayout(LayoutEventArgs levent)
            {
                base.OnLayout(levent);

                // The row starts at y = 10 + 36 + 4 = 50, below the separator. It spans the inner
                // width and is recomputed on each layout so it follows the control's size.
                customColorRect = new Rectangle(Padding.Left,
                    2 * Padding.Top + ROWS * (RECT_SIZE + SPACE) + SPACE,
                    Width - Padding.Left - Padding.Right,
                    Font.Height + 2);
            }

            protected override void OnMouseLeave(EventArgs e)
            {
                base.OnMouseLeave(e);

                // Clears the hover so no swatch or custom row stays highlighted after the pointer
                // leaves.
                currentColorX = -1;
                currentColorY = -1;
                overCustomColorRect = false;
                Invalidate();
            }
        }

        private System.ComponentModel.IContainer components;
        private Color color;
        /// <summary>
        /// Set when Color changed while the button was not available; OnVisibleChanged then redraws
        /// the preview.
        /// </summary>
        bool updatedInvisible;
        PopupWindowHelper popupWindowHelper; 
        ColorPicker colorPicker;
        
        public Color Color
        {
            get
            {
                return color;
            }
            set
            {
                if (color != value)
                {
                    color = value;
                    // The picker's own equality guard, together with this one, ends the round trip
                    // through colorPicker_SelectedColorChanged.
                    colorPicker.SelectedColor = value;
                    if (Available)
                        refreshSelectedColor();
                    else
                        updatedInvisible = true;
                    OnColorChanged(new EventArgs());
                }
            }
        }

        public ToolStripColor()
        {
            InitializeComponent();
            // Color is still empty here, so the button starts with no image.
            refreshSelectedColor();

            // popupWindowHelper is created in InitializeComponent, so that call must come before
            // this one.
            DropDown = popupWindowHelper;

            // The Color setter uses colorPicker, so nothing may set Color before this line.
            colorPicker = new ColorPicker();
            colorPicker.SelectedColorChanged += new EventHandler(colorPicker_SelectedColorChanged);
            colorPicker.CustomColorClicked += new EventHandler(colorPicker_CustomColorClicked);

            var panel = new PanelDropDown(colorPicker);
            panel.Paint += panel_Paint;

            popupWindowHelper.AssignControl(panel);
        }

        /// <summary>
        /// Draws the popup frame from the clip rectangle's size: the left, bottom and right edges,
        /// then the top edge ending at this button's own Width.
        /// </summary>
        void panel_Paint(object sender, PaintEventArgs e)
        {
            // rame
            using (Pen pen = new Pen(SystemColors.WindowFrame))
            {
                e.Graphics.DrawLine(pen, 
                    0, 
                    0, 
                    0, 
                    e.ClipRectangle.Height);
                e.Graphics.DrawLine(pen, 
                    0, 
                    e.ClipRectangle.Height - 1, 
                    e.ClipRectangle.Width - 1, 
                    e.ClipRectangle.Height - 1);
                e.Graphics.DrawLine(pen, 
                    e.ClipRectangle.Width - 1, 
                    e.ClipRectangle.Height - 1, 
                    e.ClipRectangle.Width - 1, 
                    0);
                e.Graphics.DrawLine(pen, 
                    e.ClipRectangle.Width - 1, 
                    0, 
                    Width - 1, 
                    0);
            }
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.popupWindowHelper = new MailClient.UI.Controls.ToolStripControls.PopupWindowHelper(this.components);
            this.popupWindowHelper.DropShadowEnabled = true;
            this.popupWindowHelper.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
        }

        /// <summary>
        /// components owns popupWindowHelper, so disposing it also disposes the popup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        void colorPicker_CustomColorClicked(object sender, EventArgs e)
        {
            // The popup closes before the modal dialog opens. The dialog starts from the current
            // color, and Cancel leaves Color unchanged.
            popupWindowHelper.Close();
            using (ColorDialog cd = new ColorDialog())
            {
                cd.Color = Color;
                cd.AllowFullOpen = true;
                cd.FullOpen = true;
                if (cd.ShowDialog(UIUtils.FindMainForm()) == DialogResult.OK)
                    Color = cd.Color;
            }
        }

        void colorPicker_SelectedColorChanged(object sender, EventArgs e)
        {
            // Closes the popup, then adopts the picked swatch through the Color setter.
            popupWindowHelper.Close();
            Color = colorPicker.SelectedColor;
        }

        private void refreshSelectedColor()
        {
            Image image = null;
            // An empty color shows no preview image.
            if (!Color.Equals(Color.Empty))
            {
                ColorPreset preset = new ColorPreset(Color);
                image = preset.CreatePreview(16);
            }
            Image = image;
        }

        protected virtual void OnColorChanged(EventArgs e)
        {
            EventHandler<EventArgs> temp = ColorChanged;
            if (temp != null)
                temp(this, e);
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            // Applies the preview refresh that was deferred while the button was not available.
            if (Available && updatedInvisible)
            {
                updatedInvisible = false;
                refreshSelectedColor();
            }
            base.OnVisibleChanged(e);
        }
    }
}
