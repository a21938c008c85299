using System.Collections.Generic;
using MailClient.Schedule;

namespace MailClient.UI.Notifications
{
	/// <summary>
	/// Events and tasks whose reminder is due. The popup shows even when popups are off, names the
	/// item and its start; clicking it dismisses the reminder and brings the program to the front.
	/// </summary>
	public class ScheduleObjectReminderNotificationHandler : NotificationHandler
	{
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
			return new NotificationVisual[] { visual };
		}

		public override void PerformAction(Notification notification, string action, string data, string itemId = null, string text = null)
		{
			((IScheduleObject)notification.Item).DismissReminder();
			GUITrayIcon.Instance.ActivateApplication();
			base.PerformAction(notification, action, data, itemId, text);
		}
	}
}
