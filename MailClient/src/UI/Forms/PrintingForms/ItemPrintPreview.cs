using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace MailClient.UI.Forms.PrintingForms
{
	/// <summary>
	/// The print preview of items as text: each item is a block of lines, the first in bold,
	/// laid out down the pages; the preview's print button prints the same pages.
	/// </summary>
	public abstract class ItemPrintPreview : PrintPreviewDialog
	{
		private readonly List<string[]> blocks = new List<string[]>();
		private readonly Font font = new Font(FontFamily.GenericSansSerif, 10f);
		private readonly Font headerFont = new Font(FontFamily.GenericSansSerif, 12f, FontStyle.Bold);
		private int nextBlock;
		private int nextLine;

		protected ItemPrintPreview()
		{
			PrintDocument document = new PrintDocument();
			document.BeginPrint += delegate { nextBlock = 0; nextLine = 0; };
			document.PrintPage += document_PrintPage;
			this.Document = document;
			this.Width = 800;
			this.Height = 600;
		}

		/// <summary>
		/// Sets the blocks to print, one for each item.
		/// </summary>
		protected void SetBlocks(IEnumerable<string[]> itemBlocks)
		{
			blocks.Clear();
			blocks.AddRange(itemBlocks);
			this.Document.DocumentName = this.Text;
		}

		/// <summary>
		/// "Label: value", or nothing when the value is empty.
		/// </summary>
		protected static void AddLine(List<string> lines, string label, string value)
		{
			if (!String.IsNullOrEmpty(value))
				lines.Add(label + ": " + value.Replace("\r", String.Empty).Replace('\n', ' '));
		}

		private void document_PrintPage(object sender, PrintPageEventArgs e)
		{
			RectangleF bounds = e.MarginBounds;
			float y = bounds.Top;
			StringFormat format = new StringFormat(StringFormatFlags.NoWrap);
			format.Trimming = StringTrimming.EllipsisCharacter;

			while (nextBlock < blocks.Count)
			{
				string[] lines = blocks[nextBlock];
				while (nextLine < lines.Length)
				{
					Font lineFont = nextLine == 0 ? headerFont : font;
					float height = lineFont.GetHeight(e.Graphics);
					if (y + height > bounds.Bottom && y > bounds.Top)
					{
						e.HasMorePages = true;
						return;
					}
					e.Graphics.DrawString(lines[nextLine], lineFont, Brushes.Black, new RectangleF(bounds.Left, y, bounds.Width, height), format);
					y += height;
					nextLine++;
				}
				// A blank line between items.
				y += font.GetHeight(e.Graphics);
				nextBlock++;
				nextLine = 0;
			}
			e.HasMorePages = false;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.Document.Dispose();
				font.Dispose();
				headerFont.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
