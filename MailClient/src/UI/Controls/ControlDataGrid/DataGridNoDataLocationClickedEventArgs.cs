/*
 * Event data for a click on the grid: it holds the click point and the mouse buttons, both fixed
 * at construction and exposed only through read-only properties.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace MailClient.UI.Controls.ControlDataGrid
{
    public class DataGridNoDataLocationClickedEventArgs : EventArgs
    {
        private Point location;
        
        public Point Location
        {
            get { return location; }
        }

        private MouseButtons mouseButtons;

        public MouseButtons MouseButtons
        {
            get { return mouseButtons; }
        }

        public DataGridNoDataLocationClickedEventArgs(Point location, MouseButtons buttons)
        {
            this.location = location;
            this.mouseButtons = buttons;
        }
    }
}
