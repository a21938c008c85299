using System;
using System.Globalization;
using System.Windows.Forms;
using MailClient.Storage.Application;

namespace MailClient.UI.Forms
{
	/// <summary>
	/// The commands of the main window that make a folder or an item other than a message: a new
	/// folder in the selected one, a new event, task or contact in the folder of its kind shown,
	/// else in the default one.
	/// </summary>
	public partial class formMain
	{
		partial void InitializeNewItems()
		{
			menuItem_File.DropDownItems.Insert(1, new ToolStripMenuItem("New &folder...", null, delegate { showNewFolder(); }) { ShortcutKeys = Keys.Control | Keys.Shift | Keys.E });
			menuItem_File.DropDownItems.Insert(2, new ToolStripMenuItem("New &event", null, delegate { showNewEvent(); }));
			menuItem_File.DropDownItems.Insert(3, new ToolStripMenuItem("New &task", Properties.Resources.task, delegate { formTask.ShowTaskForm(selectedOrDefault(FolderType.Task, SpecialFolderType.DefaultTasks), DateTime.Now); }));
			menuItem_File.DropDownItems.Insert(4, new ToolStripMenuItem("New &contact", Properties.Resources.createcontact, delegate { formContact.ShowContactForm(selectedOrDefault(FolderType.Contact, SpecialFolderType.DefaultContacts)); }));
		}

		private Folder selectedOrDefault(FolderType type, SpecialFolderType special)
		{
			Folder folder = SelectedFolder;
			if (folder == null || (folder.Type & type) == 0)
				folder = Program.AccountManager.DefaultLocalAccount.GetSpecialFolder(special);
			return folder;
		}

		private void showNewFolder()
		{
			Folder folder = SelectedFolder ?? Program.AccountManager.DefaultLocalAccount.AccountFolder;
			formNewFolder.Show(this, folder);
		}

		/// <summary>
		/// A new event today at the start of the working day (the WorkDayStart setting, "8:00").
		/// </summary>
		private void showNewEvent()
		{
			DateTime start = DateTime.ParseExact(Settings.Settings.Instance.GetValue("WorkDayStart", "8:00"), "H:mm", CultureInfo.InvariantCulture);
			DateTime today = DateTime.Today;
			formEvent.ShowEventForm(selectedOrDefault(FolderType.Event, SpecialFolderType.DefaultCalendar), new DateTime(today.Year, today.Month, today.Day, start.Hour, start.Minute, 0), false);
		}
	}
}
