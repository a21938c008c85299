/*
 * Carries the details of a click on a data grid cell to event handlers: which column and row were
 * hit, the cell bounds, the mouse buttons, the object bound to that row and the mouse position on
 * the parent form.
 */
using System;

namespace MailClient.UI.Controls.ControlDataGrid
{
    /// <summary>
    /// Immutable once built: every property is read-only and the constructor sets the values
    /// handlers receive.
    /// </summary>
    public class DataGridCellClickedEventArgs : EventArgs
    {
        private DataGridColumn column;
        private int rowIndex;
        private System.Drawing.Rectangle bounds;
        private System.Windows.Forms.MouseButtons mouseButtons;

        private object boundObject;
        private System.Drawing.Brush backBrush;
        private System.Drawing.Color textColor;
        private System.Drawing.Font font;

        // location of mouse on parent form when clicked
        private System.Drawing.Point location;

        //
        // Get only Properties
        //
        public DataGridColumn Column
        {
            get
            {
                return column;
            }
        }

        /// <summary>
        /// Row index as supplied by the raising grid; this class does not check it against the
        /// grid's row count.
        /// </summary>
        public int RowIndex
        {
            get
            {
                return rowIndex;
            }
        }

        public System.Drawing.Rectangle Bounds
        {
            get
            {
                return bounds;
            }
        }

        public System.Windows.Forms.MouseButtons MouseButtons
        {
            get
            {
                return mouseButtons;
            }
        }

        /// <summary>
        /// Data item of the clicked row, passed through untyped, so handlers cast it to the type
        /// they bound.
        /// </summary>
        public object BoundObject
        {
            get
            {
                return boundObject;
            }

        }

        public System.Drawing.Brush BackBrush
        {
            get
            {
                return backBrush;
            }

        }

        public System.Drawing.Color TextColor
        {
            get
            {
                return textColor;
            }
        }

        public System.Drawing.Font Font
        {
            get
            {
                return font;
            }

        }

        /// <summary>
        /// location of mouse (on parent form) when column was clicked.
        /// </summary>
        public System.Drawing.Point Location
        {
            get { return location; }
        }

        /// <summary>
        /// Takes the cell rectangle and the parent-form mouse point as separate values, so handlers
        /// can place popups either relative to the cell or at the click position.
        /// </summary>
        public DataGridCellClickedEventArgs(DataGridColumn column, int rowIndex, System.Drawing.Rectangle bounds, System.Windows.Forms.MouseButtons mouseButtons, object boundObject, System.Drawing.Point location)
            : base()
        {
            this.column = column;
            this.rowIndex = rowIndex;
            this.bounds = bounds;
            this.mouseButtons = mouseButtons;

            this.boundObject = boundObject;
            this.location = location;
        }

    }  // class DataGridCellClickedEventArgs
}
