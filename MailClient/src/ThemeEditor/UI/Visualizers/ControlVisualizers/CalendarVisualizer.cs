/*
 * Previews a calendar wrapper bound to the sample event folder from EventsProvider, with the
 * calendar's context menu turned off. The folder is set after the base class has created the
 * wrapper and added it to the panel.
 */
using MailClient.ThemeEditor.UI.Controls;
using MailClient.ThemeEditor.UI.DataProviders;

namespace MailClient.ThemeEditor.UI.Visualizers.ControlVisualizers
{
	public class CalendarVisualizer : GenericControlVisualizer<ControlCalendarVisualizer>
	{
		public override void Visualize(ControlPreviewPanel parent)
		{
			base.Visualize(parent);
			this.control.Calendar.AllowContextMenu = false;
			this.control.Calendar.Folder = EventsProvider.GetEventFolder();
		}

		protected override ControlCalendarVisualizer CreateControl()
		{
			return new ControlCalendarVisualizer();
		}
	}
}
