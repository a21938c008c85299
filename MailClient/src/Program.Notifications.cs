using System;
using System.Collections.Generic;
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
		/// The reminders handed on, each as its store, item and due time: each once.
		/// </summary>
		private static readonly HashSet<(IScheduleRepository, ulong, DateTime)> remindersHandedOn = new HashSet<(IScheduleRepository, ulong, DateTime)>();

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
		/// Hands each event and task whose reminder is due, and was not handed on for that time
		/// before, to the Notifier, unless its folder does not process reminders.
		/// </summary>
		private static void CheckReminders()
		{
			// From just after DateTime.MinValue, which marks a reminder not worked out yet.
			QueryDefinition due = new QueryDefinition(new DateQuery("nextReminder", new DateTime(1), DateTime.UtcNow));

			foreach (IScheduleRepository repository in new IScheduleRepository[] { RepositoryFactory.EventRepository, RepositoryFactory.TaskRepository })
			{
				foreach (IScheduleRepositoryItem item in repository.Find(due))
				{
					Folder folder = Folder.GetFolderObjectByOid(item.FolderId);
					if (folder != null && folder.ProcessReminders && remindersHandedOn.Add((repository, item.Oid, item.NextReminder)))
						Notifier.Instance.AddNotification(repository == RepositoryFactory.EventRepository ? (object)folder.EventItems.CreateItemObject(item) : folder.TaskItems.CreateItemObject(item));
				}
			}
		}
	}
}
