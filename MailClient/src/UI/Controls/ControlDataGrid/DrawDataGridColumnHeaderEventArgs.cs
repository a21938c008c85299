/*
 * Event data for drawing a column header: the graphics surface, the column, the outer and client
 * rectangles, and a Handled flag a handler can set.
 */
#region Using directives

using MailClient.UI.Controls.ControlDataGrid;
using System;
using System.Drawing;

#endregion

namespace MailClient.UI.Controls.ControlDataGrid
{
    public class DrawDataGridColumnHeaderEventArgs : EventArgs
    {
        /// <summary>
        /// These initializers are always overwritten, because the constructor assigns both
        /// rectangles.
        /// </summary>
        private Rectangle bounds = new Rectangle();
        private Rectangle clientBounds = new Rectangle();
        private Boolean handled;
        private DataGridColumn column;
        private Graphics graphics;

        public Rectangle Bounds	{get{return bounds;}}
        public Rectangle ClientBounds {get{return clientBounds;}}
        public Boolean Handled {get{return handled;} set{handled = value;}}
        public DataGridColumn Column {get{return column;}}
        public Graphics Graphics {get{return graphics;}}

        public DrawDataGridColumnHeaderEventArgs(Graphics graphics, DataGridColumn column, Rectangle bounds, Rectangle clientBounds)
        {
            this.graphics = graphics;
            this.bounds = bounds;
            this.clientBounds = clientBounds;
            this.column = column;
            // Handled always starts false, and afterwards only its setter changes it.
            this.handled = false;
        }
    }
}
