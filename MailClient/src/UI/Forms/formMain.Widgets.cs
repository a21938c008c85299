using System.Windows.Forms;
using MailClient.UI.Controls.ControlWidgetManager;

namespace MailClient.UI.Forms
{
	/// <summary>
	/// The widget pane of the main window (DisplayItemType.Widget, Go, Widgets): the calendar
	/// widget, whose views open the calendar.
	/// </summary>
	public partial class formMain
	{
		private FlowLayoutPanel widgets;

		partial void InitializeWidgets()
		{
			widgets = new FlowLayoutPanel();
			widgets.Name = "widgets";
			widgets.AutoScroll = true;
			widgets.Controls.Add(new ControlWidgetCalendar());
			((ToolStripMenuItem)menuStrip.Items["menuItem_Go"]).DropDownItems.Add(new ToolStripMenuItem("&Widgets", null, delegate { ActivateFolders(DisplayItemType.Widget, false); }));
		}
	}
}
