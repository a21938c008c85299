using System;
using System.Windows.Forms;
using MailClient.Storage.Data;
using MailClient.Storage.Query;
using MailClient.UI;
using MailClient.UI.Notifications;
using Folder = MailClient.Storage.Application.Folder;

namespace MailClient
{
	public static partial class Program
	{
		/// <summary>
		/// How often the reminders of events and tasks are checked, in milliseconds.
		/// </summary>
		private const int ReminderCheckInterval = 10000;

		private static Timer reminderTimer;

		/// <summary>
		/// The reminders due up to this time (UTC) are handed on. It starts just after
		/// DateTime.MinValue, which marks a reminder not worked out yet.
		/// </summary>
		private static DateTime remindersCheckedUntil = new DateTime(1, DateTimeKind.Utc);

		static partial void InitializeNotifications()
		{
			Notifier.Initialize();
			Notifier.Instance.InitNotificationHandlers(GUITrayIcon.Instance);
			Notifier.Instance.ShowNotifications();
			GUITrayIcon.Instance.ShowInfo(null);

			reminderTimer = new Timer();
			reminderTimer.Interval = ReminderCheckInterval;
			reminderTimer.Tick += delegate { CheckReminders(); };
			reminderTimer.Start();
		}

		static partial void UninitializeNotifications()
		{
			if (reminderTimer != null)
				reminderTimer.Dispose();
			Notifier.Uninitialize();
			GUITrayIcon.Instance.Hide();
		}

		/// <summary>
		/// Hands each event and task whose reminder fell due since the last check (at the first
		/// check, each one due) to the Notifier, unless its folder does not process reminders.
		/// </summary>
		private static void CheckReminders()
		{
			DateTime now = DateTime.UtcNow;
			QueryDefinition due = new QueryDefinition(new DateQuery("nextReminder", remindersCheckedUntil, now));
			remindersCheckedUntil = now.AddTicks(1);

			foreach (IScheduleRepository repository in new IScheduleRepository[] { RepositoryFactory.EventRepository, RepositoryFactory.TaskRepository })
			{
				foreach (IScheduleRepositoryItem item in repository.Find(due))
				{
					Folder folder = Folder.GetFolderObjectByOid(item.FolderId);
					if (folder != null && folder.ProcessReminders)
						Notifier.Instance.AddNotification(repository == RepositoryFactory.EventRepository ? (object)folder.EventItems.CreateItemObject(item) : folder.TaskItems.CreateItemObject(item));
				}
			}
		}
	}
}
