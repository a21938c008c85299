/*
 * Carries the data for a drag that starts on a data grid item: the mouse button used and the item
 * object, both set in the constructor.
 */
using System.Windows.Forms;

namespace MailClient.UI.Controls.ControlDataGrid
{
	public class DataGridItemDragEventArgs : System.EventArgs
	{
		private MouseButtons button;
		private object item;
		
		public MouseButtons Button
		{
			get { return button; }	
		}
		
		public object Item
		{
			get { return item; }	
		}
		
		public DataGridItemDragEventArgs(MouseButtons button, object item)
		{
			this.button = button;
			this.item = item;
		}
	}
}
