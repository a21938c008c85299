using System;
using System.Collections.Generic;
using MailClient.Schedule;

namespace MailClient.UI.Notifications
{
	/// <summary>
	/// Events and tasks whose reminder is due. The popup shows even when popups are off, names the
	/// item and its start, and offers Snooze, which puts the reminder off, and Dismiss; clicking
	/// it dismisses the reminder too. Both bring the program to the front.
	/// </summary>
	public class ScheduleObjectReminderNotificationHandler : NotificationHandler
	{
		/// <summary>
		/// The action of the Snooze button.
		/// </summary>
		private const string SnoozeAction = "snooze";

		/// <summary>
		/// How long Snooze puts the reminder off: the advance a new reminder gets.
		/// </summary>
		private static readonly TimeSpan SnoozeTime = new TimeSpan(0, 5, 0);

		public override NotificationPriorty Priority
		{
			get { return NotificationPriorty.Highest; }
		}

		public override bool IsForcedPopup
		{
			get { return true; }
		}

		public override bool IsCompatibleObject(Notification notification)
		{
			return notification.Item is IScheduleObject;
		}

		public override IEnumerable<NotificationVisual> GetVisual(Notification notification)
		{
			IScheduleObject item = (IScheduleObject)notification.Item;
			NotificationVisual visual = new NotificationVisual();
			visual.Scenario = NotificationScenario.Reminder;
			visual.Caption = item.Summary;
			visual.Text = item.Start.ToString("g");
			visual.AdditionalText = item.Location;
			visual.Buttons.Add(new NotificationButton { Text = Resources.UI.Notifications.Snooze, Action = SnoozeAction });
			visual.Buttons.Add(new NotificationButton { Text = Resources.UI.Notifications.Dismiss });
			return new NotificationVisual[] { visual };
		}

		public override void PerformAction(Notification notification, string action, string data, string itemId = null, string text = null)
		{
			if (action == SnoozeAction)
				((IScheduleObject)notification.Item).SnoozeReminder(SnoozeTime);
			else
				((IScheduleObject)notification.Item).DismissReminder();
			GUITrayIcon.Instance.ActivateApplication();
			base.PerformAction(notification, action, data, itemId, text);
		}
	}
}
