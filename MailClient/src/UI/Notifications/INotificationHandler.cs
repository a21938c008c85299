using System.Collections.Generic;

namespace MailClient.UI.Notifications
{
	/// <summary>
	/// Handles one kind of notification: says which notifications it takes, what they show and
	/// what their actions do. The Notifier asks the handlers in the order they were added.
	/// </summary>
	public interface INotificationHandler
	{
		/// <summary>
		/// Raised when a notification of this handler was dealt with (opened, answered or
		/// dismissed), so it is taken off the screen and the tray.
		/// </summary>
		event NotificationEventHandler NotificationHandled;

		/// <summary>
		/// Of the handlers with notifications in the tray, the one with the highest priority
		/// decides the icon.
		/// </summary>
		NotificationPriorty Priority { get; }

		/// <summary>
		/// Whether the popup shows even when popups are turned off for the situation.
		/// </summary>
		bool IsForcedPopup { get; }

		bool DefaultShowPopup { get; }

		bool DefaultPlaySound { get; }

		bool DefaultShowNotifyIcon { get; }

		bool IsCompatibleObject(Notification notification);

		bool ShouldPlaySound(object item);

		/// <summary>
		/// What the notification shows, one visual for each popup.
		/// </summary>
		IEnumerable<NotificationVisual> GetVisual(Notification notification);

		TrayIconShowInfo SetTrayIcon(IList<Notification> notifications);

		TaskbarIconShowInfo SetTaskbarIcon(IList<Notification> notifications);

		/// <summary>
		/// Carries out an action of a notification shown: a button's action, or an empty action
		/// when the notification itself was clicked.
		/// </summary>
		void PerformAction(Notification notification, string action, string data, string itemId = null, string text = null);

		/// <summary>
		/// Carries out an action of a notification known only by the id of its item.
		/// </summary>
		void PerformAction(string itemId, string action, string data, string text);

		void Uninitialize();
	}
}
