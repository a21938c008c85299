/*
 * Holds a widget's column, order and height and writes each change through to the ActiveWidgets
 * row keyed by its id. Each setter updates the field first and then the database, even when the
 * value is unchanged.
 */
using MailClient.Db;

namespace MailClient.UI.Widgets
{
	public class WidgetLocation
	{
		private int id;

		private int column;

		private int order;

		private int height;

		public int Column
		{
			get
			{
				return this.column;
			}
			set
			{
				this.column = value;
				Database.Instance.Update("ActiveWidgets", new DatabaseParameter("id", this.id), new DatabaseParameter[] { new DatabaseParameter("column", value) });
				return;
			}
		}

		public int Height
		{
			get
			{
				return this.height;
			}
			set
			{
				this.height = value;
				Database.Instance.Update("ActiveWidgets", new DatabaseParameter("id", this.id), new DatabaseParameter[] { new DatabaseParameter("height", value) });
				return;
			}
		}

		public int ID
		{
			get
			{
				return this.id;
			}
			set
			{
				// The id can be set only while it is still 0, so a location that already has a row
				// key keeps it.
				if (this.id == 0)
				{
					this.id = value;
				}
			}
		}

		public int Order
		{
			get
			{
				return this.order;
			}
			set
			{
				this.order = value;
				Database.Instance.Update("ActiveWidgets", new DatabaseParameter("id", this.id), new DatabaseParameter[] { new DatabaseParameter("order", value) });
				return;
			}
		}

		public WidgetLocation(int id, int column, int order, int height)
		{
			this.id = id;
			this.column = column;
			this.order = order;
			this.height = height;
			return;
		}
	}
}
