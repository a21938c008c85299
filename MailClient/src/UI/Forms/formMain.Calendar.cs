using System;
using System.Windows.Forms;
using MailClient.Storage.Application;
using MailClient.UI.Controls;

namespace MailClient.UI.Forms
{
	/// <summary>
	/// The calendar pane of the main window: the calendar shows the selected calendar folder
	/// through a search folder whose active folder it is, on the day picked in the left spine's
	/// date selector; it shows the work days anew after its preferences change them.
	/// </summary>
	public partial class formMain
	{
		private controlCalendarPanel calendarPanel;
		private SearchFolder calendarFolder;

		partial void InitializeCalendarPane()
		{
			calendarPanel = new controlCalendarPanel();
			calendarPanel.Name = "calendarPanel";
			paneDeletes[calendarPanel] = calendarPanel.ControlCalendar.DeleteSelected;
			// The designer left a fixed date in the panel; the calendar opens on today.
			calendarPanel.ControlCalendar.SelectedDate = DateTime.Today;
			calendarFolder = new SearchFolder(FolderType.Event);
			calendarPanel.ControlCalendar.CalendarPreferencesChanged += delegate { calendarPanel.ControlCalendar.ForceRefreshWorkDaysSettings(); };
			leftSpine.DateSelector.DateSelected += delegate(object sender, DateRangeEventArgs e)
			{
				ActivateFolders(DisplayItemType.Event, true);
				calendarPanel.ControlCalendar.SelectedDate = e.Start;
			};
		}

		partial void ShowEventFolder(Folder folder, ref Control pane)
		{
			foreach (Folder shown in calendarFolder.AggregatedFolders)
			{
				if (shown != folder)
					calendarFolder.RemoveMonitoredFolder(shown);
			}
			if (!calendarFolder.AggregatedFolders.Contains(folder))
				calendarFolder.AddMonitoredFolder(folder);
			calendarFolder.ActiveFolder = folder;
			// The calendar's folder is set once; it follows the search folder from then on.
			if (calendarPanel.ControlCalendar.Folder != calendarFolder)
				calendarPanel.ControlCalendar.Folder = calendarFolder;
			pane = calendarPanel;
		}

		/// <summary>
		/// Shows the calendar in the view.
		/// </summary>
		public void ShowCalendar(controlCalendar.ViewType viewType)
		{
			ActivateFolders(DisplayItemType.Event, true);
			calendarPanel.ControlCalendar.ActualViewType = viewType;
		}
	}
}
