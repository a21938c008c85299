/*
 * Carries the data for painting one owner-drawn ControlDataGrid row. It holds the graphics
 * surface, the row bounds, selection and focus state, the font and the row's bound object, all set
 * in the constructor. Handlers can paint the standard background with DrawBackground. They can
 * also fetch cell text or images, which are got by calling back into the owning grid with the
 * row's bound object.
 */
using System.Drawing;
using System.Windows.Forms;

namespace MailClient.UI.Controls.ControlDataGrid
{
	public class DataGridOwnerDrawRowEventArgs : System.EventArgs
	{
		private ControlDataGrid owner;

		private Graphics graphics;
		private Rectangle bounds;
		private Rectangle clientBounds;
		private int rowIndex;
		private bool isSelected;
		private bool isFocused;
		private Font font;
		private object boundObject;
		
		public Graphics Graphics
		{
			get { return graphics; }	
		}

		public Rectangle Bounds
		{
			get { return bounds; }	
		}
		
		public Rectangle ClientBounds
		{
			get { return clientBounds; }	
		}
		
		public int RowIndex
		{
			get { return rowIndex; }	
		}

		public bool IsSelected
		{
			get { return isSelected; }	
		}

		public bool IsFocused
		{
			get { return isFocused; }	
		}

		public Font Font
		{
			get { return font; }	
		}

		public object BoundObject
		{
			get { return boundObject; }	
		}
		
		public void DrawBackground()
		{
			if (isSelected)
			{
				graphics.FillRectangle(SystemBrushes.Highlight, bounds);
			}
			else
			{
				graphics.FillRectangle(SystemBrushes.Window, bounds);
			}
			if (isFocused)
			{
				Color c = SystemColors.Highlight;
				// The focus rectangle's foreground is the inverse of the highlight color, so it
				// stands out against the selected fill. For example, a highlight of (0, 120, 215)
				// gives (255, 135, 40).
				ControlPaint.DrawFocusRectangle(graphics, bounds, Color.FromArgb(c.A, 255-c.R, 255-c.G, 255-c.B), c);
			}
		}
		
		public string GetCellText(DataGridColumn col)
		{
			// A column object is turned into its DisplayIndex, so the index passed to the grid
			// follows display order.
			return GetCellText(col.DisplayIndex);	
		}
		
		public string GetCellText(int col)
		{
			return owner.GetCellText(col, boundObject);	
		}
		public Bitmap GetCellImage(DataGridColumn col)
		{
			return GetCellImage(col.DisplayIndex);	
		}
		public Bitmap GetCellImage(int col)
		{
			return owner.GetCellImage(col, boundObject);	
		}
		
		
		public DataGridOwnerDrawRowEventArgs(ControlDataGrid owner,
			Graphics graphics, Rectangle bounds, Rectangle clientBounds, int rowIndex,
			bool isSelected, bool isFocused, Font font, object boundObject)
		{
			this.owner = owner;
			this.graphics = graphics;
			this.bounds = bounds;
			this.clientBounds = clientBounds;
			this.isFocused = isFocused;
			this.isSelected = isSelected;
			this.rowIndex = rowIndex;
			this.boundObject = boundObject;
			this.font = font;
		}
	}
}
