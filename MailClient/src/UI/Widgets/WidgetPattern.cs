/*
 * Describes one widget definition and whether it is currently placed, where a placement is a row
 * in the ActiveWidgets table linked back through fk_widget. The constructor looks up an existing
 * placement, ShowPattern inserts a new row, and HidePattern deletes it. The location field mirrors
 * that row and is null when there is none. Static helpers convert categories and types to and from
 * their stored number and string forms.
 */
using System;
using MailClient.Db;

namespace MailClient.UI.Widgets {
	public class WidgetPattern {
		public enum WidgetCategory { ElementaryFunctions, WebWidget, RSSWidget };
		public enum WidgetType { Mail, Calendar, Contacts, Tasks, HTML, RSS }
		private WidgetLocation location;

		public WidgetLocation Location { get { return location; } }
		private int id;

		public int ID {
			get { return id; }
			// The setter only takes effect while id is still 0, so an id given to the constructor,
			// or one set later, cannot be replaced.
			set { if (id == 0) id = value; }
		}
		private WidgetType type;
		private WidgetCategory category;
		private String title;
		private String name;
		private String properties;

		public WidgetType Type { get { return type; } }

		public WidgetCategory Category { get { return category; } }

		public String Title { get { return title; } }

		public String Name { get { return name; } }

		public String Properties { get { return properties; } }

		public void ShowPattern(int column, int order) {
			// Every new placement starts with a fixed height of 250, which is also copied into the
			// in-memory location.
			int locID = (int)Database.Instance.InsertWithId("ActiveWidgets", 
				new DatabaseParameter("column", column),
				new DatabaseParameter("order", order),
				new DatabaseParameter("height", 250),
				new DatabaseParameter("fk_widget", id));
			this.location = new WidgetLocation(locID, column, order, 250);
		}

		public bool Enabled {
			get {
				// A widget counts as enabled exactly when a placement row was loaded or created.
				if (location == null) return false;
				else return true;
			}
		}

		public void HidePattern() {
			if (location != null) {
				Database.Instance.Delete("ActiveWidgets", new DatabaseParameter("id", location.ID));
				// Clearing location makes a second call do nothing and makes Enabled return false.
				location = null;
			}
		}

		public WidgetPattern(int id, string name, string title, WidgetType type, WidgetCategory category, string properties) {
			this.id = id;
			this.name = name;
			this.title = title;
			this.type = type;
			this.category = category;
			this.properties = properties;

			string sql = "select \"id\",\"column\",\"order\",\"height\" from \"ActiveWidgets\" where fk_widget=" + id;
			System.Data.IDataReader loc = Database.Instance.CommandQuery(sql);

			// Only the first matching row is read, and with no row location stays null.
			if (loc.Read())
				location = new WidgetLocation(loc.GetInt32(0), loc.GetInt32(1), loc.GetInt32(2), loc.GetInt32(3));

			loc.Dispose();
		}

		public override string ToString() { return name; }

		/// <summary>
		/// Any number other than 1 or 2, such as 0 or 7, falls through to RSSWidget.
		/// </summary>
		public static WidgetCategory IntToWidgetCategory(int cat) {
			switch (cat) {
				case 1: return WidgetCategory.ElementaryFunctions;
				case 2: return WidgetCategory.WebWidget;
				default: return WidgetCategory.RSSWidget;
			}
		}

		/// <summary>
		/// Gives 1, 2 or 3, the inverse of IntToWidgetCategory.
		/// </summary>
		public static int WidgetCategoryToInt(WidgetCategory cat) {
			switch (cat) {
				case WidgetCategory.ElementaryFunctions: return 1;
				case WidgetCategory.WebWidget: return 2;
				default: return 3;
			}
		}

		public static WidgetType StringToWidgetType(string t) {
			if (t == "Mail") return WidgetType.Mail;
			if (t == "Calendar") return WidgetType.Calendar;
			// Both spellings are accepted because WidgetTypeToString writes "Task", so the stored
			// form maps back to Tasks.
			if (t == "Tasks" || t == "Task") return WidgetType.Tasks;
			if (t == "Contacts") return WidgetType.Contacts;
			if (t == "RSS") return WidgetType.RSS;
			// Any unmatched string, including null, becomes HTML.
			return WidgetType.HTML;
		}

		public static string WidgetTypeToString(WidgetType t) {
			switch (t) {
				case WidgetType.Mail: return "Mail";
				case WidgetType.Calendar: return "Calendar";
				case WidgetType.Tasks: return "Task";
				case WidgetType.Contacts: return "Contacts";
				case WidgetType.RSS: return "RSS";
				default: return "HTML";
			}
		}
	}

}
