/*
 * Previews the read-only calendar task list, which must be associated with a calendar control. The
 * calendar is created with the list in CreateControl, given the same size, and disposed on
 * deactivation.
 */
using MailClient.ThemeEditor.UI.Controls;
using MailClient.UI.Controls.Calendar;
using System.ComponentModel;

namespace MailClient.ThemeEditor.UI.Visualizers.ControlVisualizers
{
	public class CalendarTasksVisualizer : GenericControlVisualizer<ControlCalendarTasks>
	{
		private controlCalendar calendar;

		protected override ControlCalendarTasks CreateControl()
		{
			// Kept in a field because Deactivate must dispose it. It is never added to the panel,
			// so the base Deactivate does not reach it.
			calendar = new controlCalendar();
			ControlCalendarTasks controlCalendarTasks = new ControlCalendarTasks
			{
				ReadOnly = true
			};
			controlCalendarTasks.AssociateCalendar(calendar);
			return controlCalendarTasks;
		}

		public override void Visualize(ControlPreviewPanel parent)
		{
			parent.DrawBorder = true;
			base.Visualize(parent);
			// Both controls get the same scaled 450 by 200 size.
			base.control.Size = (calendar.Size = Common.UI.ScaleUtils.Scale(parent, new System.Drawing.Size(450, 200)));
			base.control.IsMinimized = false;
		}

		public override void Deactivate()
		{
			base.Deactivate();
			calendar?.Dispose();
		}
	}
}
