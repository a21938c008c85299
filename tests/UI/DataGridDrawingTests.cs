using System;
using System.Drawing;
using System.Windows.Forms;
using MailClient.Collections;
using MailClient.UI.Controls.ControlDataGrid;
using Xunit;

namespace MailClient.Tests.UI
{
	/// <summary>
	/// The grids (tasks, contacts, sidebar lists) draw each cell's text through the GDI text
	/// calls of WinApi.Win32, which draw with GDI+ here: a row must show its text, in its column,
	/// aligned as the column says.
	/// </summary>
	public class DataGridDrawingTests
	{
		public class Row
		{
			public string Name { get; set; }
			public int Size { get; set; }
		}

		public class MailRow
		{
			public string Subject { get; set; }
			public bool Unread { get; set; }
		}

		/// <summary>
		/// The x positions between left and right where the row has dark (text) pixels.
		/// </summary>
		private static int[] inkRange(Bitmap bitmap, int left, int right)
		{
			int first = -1, last = -1;
			for (int x = left; x < right; x++)
			{
				for (int y = 0; y < bitmap.Height; y++)
				{
					if (bitmap.GetPixel(x, y).GetBrightness() < 0.4f)
					{
						if (first < 0)
							first = x;
						last = x;
						break;
					}
				}
			}
			return new[] { first, last };
		}

		[Fact]
		public void ARowDrawsItsCellsTextAlignedInItsColumns()
		{
			using (ControlDataGrid grid = new ControlDataGrid())
			{
				grid.Size = new Size(320, 120);
				grid.ShowGrid = false;
				DataGridColumn name = new DataGridColumn("Name", "Name", 160);
				name.Binding = "Name";
				DataGridColumn size = new DataGridColumn("Size", "Size", 160);
				size.Binding = "Size";
				size.ContentHorizontalAlign = HorizontalAlignment.Right;
				grid.Columns.Add(name);
				grid.Columns.Add(size);
				grid.SetDataSource(new BindableList<Row>(new[] { new Row { Name = "WWWW", Size = 7 } }));

				using (Bitmap bitmap = new Bitmap(320, grid.CurrentRowHeight))
				using (Graphics g = Graphics.FromImage(bitmap))
				{
					g.Clear(Color.White);
					grid.DrawRowToGraphics(g, 0, 0, 0);

					// The name starts at the left of the first column.
					int[] nameInk = inkRange(bitmap, 0, 160);
					Assert.InRange(nameInk[0], 0, 12);
					Assert.True(nameInk[1] - nameInk[0] > 15, "the name is drawn");

					// The number stands at the right end of the second column.
					int[] sizeInk = inkRange(bitmap, 160, 320);
					Assert.InRange(sizeInk[1], 300, 319);
					Assert.True(sizeInk[0] > 290, "only the number is drawn, at the right");
				}
			}
		}

		[Fact]
		public void ARowBoundToTheHighlightFontIsDrawn()
		{
			using (ControlDataGrid grid = new ControlDataGrid())
			{
				grid.Size = new Size(320, 120);
				grid.ShowGrid = false;
				DataGridColumn subject = new DataGridColumn("Subject", "Subject", 320);
				subject.Binding = "Subject";
				grid.Columns.Add(subject);
				// Unread rows take the highlight font; neither Font nor HighlightedFontStyle is set.
				grid.BindingFontSelectionProperty = "Unread";
				grid.SetDataSource(new BindableList<MailRow>(new[] { new MailRow { Subject = "WWWW", Unread = true } }));

				using (Bitmap bitmap = new Bitmap(320, grid.CurrentRowHeight))
				using (Graphics g = Graphics.FromImage(bitmap))
				{
					g.Clear(Color.White);
					grid.DrawRowToGraphics(g, 0, 0, 0);

					int[] subjectInk = inkRange(bitmap, 0, 320);
					Assert.True(subjectInk[1] - subjectInk[0] > 15, "the subject is drawn");
				}
			}
		}

		[Fact]
		public void SelectingTheFirstRowOfAnEmptyGridSelectsNothing()
		{
			using (ControlDataGrid grid = new ControlDataGrid())
			{
				grid.Size = new Size(320, 120);
				DataGridColumn name = new DataGridColumn("Name", "Name", 160);
				name.Binding = "Name";
				grid.Columns.Add(name);
				grid.SetDataSource(new BindableList<Row>());

				grid.SelectFirst();

				Assert.Equal(0L, grid.SelectedItemsCount);
				Assert.Empty(grid.SelectedItems);
			}
		}
	}
}
