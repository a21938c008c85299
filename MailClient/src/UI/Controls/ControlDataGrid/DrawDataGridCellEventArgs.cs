/*
 * Event data for custom drawing of one data grid cell. It carries the Graphics to draw with; the
 * column, row index and bound object; the cell bounds and client bounds; and the brush, text
 * colour and font to use. Handled, IsSelected and IsFocused have setters, so a handler can change
 * them for the raising code to read back. Every other value is fixed by the constructor.
 */
using System;
using System.Drawing;

namespace MailClient.UI.Controls.ControlDataGrid
{
    public class DrawDataGridCellEventArgs : EventArgs
    {
        private Rectangle bounds;
        /// <summary>
        /// Both rectangles come from the caller and are stored without any adjustment or check that
        /// one lies inside the other.
        /// </summary>
        private Rectangle clientBounds;
        /// <summary>
        /// Starts false, set explicitly at the end of the constructor. A handler may set it, and
        /// the raising code reads whatever value it is left with.
        /// </summary>
        private bool handled;
        private DataGridColumn column;
        /// <summary>
        /// Handed in by reference; this class neither creates nor disposes the Graphics.
        /// </summary>
        private Graphics graphics;
        private int rowIndex;
        private bool isSelected;
        private bool isFocused;
        private object boundObject;
        /// <summary>
        /// The brush is stored as passed; nothing in this class creates or disposes it.
        /// </summary>
        private Brush backBrush;
        private Color textColor;
        private Font font;

        public Rectangle Bounds
        {
            get
            {
                return bounds;
            }
        }

        public Rectangle ClientBounds
        {
            get
            {
                return clientBounds;
            }
        }

        public bool Handled
        {
            get
            {
                return handled;
            }
            set
            {
                handled = value;
            }
        }

        public DataGridColumn Column
        {
            get
            {
                return column;
            }
        }

        public Graphics Graphics
        {
            get
            {
                return graphics;
            }
        }

        public int RowIndex
        {
            get
            {
                return rowIndex;
            }
        }

        /// <summary>
        /// Writable, unlike most values here, so a handler can change the selected state before the
        /// raising code reads it back.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                isSelected = value;
            }
        }

        /// <summary>
        /// Writable like IsSelected, so a handler can change the focus state the raising code reads
        /// back.
        /// </summary>
        public bool IsFocused
        {
            get
            {
                return isFocused;
            }
            set
            {
                isFocused = value;
            }
        }

        public object BoundObject
        {
            get
            {
                return boundObject;
            }
        }

        public Brush BackBrush
        {
            get
            {
                return backBrush;
            }
        }

        public Color TextColor
        {
            get
            {
                return textColor;
            }
        }

        public Font Font
        {
            get
            {
                return font;
            }
        }

        public DrawDataGridCellEventArgs(Graphics graphics, DataGridColumn column, object boundObject, Rectangle bounds, Rectangle clientBounds, int rowIndex, bool isSelected, bool isFocused, Brush backBrush, Color textColor, Font font)
        {
            this.graphics = graphics;
            this.bounds = bounds;
            this.clientBounds = clientBounds;
            this.column = column;
            this.boundObject = boundObject;
            this.rowIndex = rowIndex;
            this.isSelected = isSelected;
            this.isFocused = isFocused;
            this.backBrush = backBrush;
            this.textColor = textColor;
            this.font = font;

            handled = false;
        }
    }
}
