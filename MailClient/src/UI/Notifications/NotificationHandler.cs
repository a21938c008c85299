using System.Collections.Generic;

namespace MailClient.UI.Notifications
{
	/// <summary>
	/// What most handlers share: normal priority, popup, sound and tray entry on by default, no
	/// tray or taskbar icon of their own, and an action that just marks the notification handled.
	/// </summary>
	public abstract class NotificationHandler : INotificationHandler
	{
		public event NotificationEventHandler NotificationHandled;

		public virtual NotificationPriorty Priority
		{
			get { return NotificationPriorty.Normal; }
		}

		public virtual bool IsForcedPopup
		{
			get { return false; }
		}

		public virtual bool DefaultShowPopup
		{
			get { return true; }
		}

		public virtual bool DefaultPlaySound
		{
			get { return true; }
		}

		public virtual bool DefaultShowNotifyIcon
		{
			get { return true; }
		}

		public abstract bool IsCompatibleObject(Notification notification);

		public virtual bool ShouldPlaySound(object item)
		{
			return true;
		}

		public abstract IEnumerable<NotificationVisual> GetVisual(Notification notification);

		public virtual TrayIconShowInfo SetTrayIcon(IList<Notification> notifications)
		{
			return null;
		}

		public virtual TaskbarIconShowInfo SetTaskbarIcon(IList<Notification> notifications)
		{
			return null;
		}

		public virtual void PerformAction(Notification notification, string action, string data, string itemId = null, string text = null)
		{
			OnNotificationHandled(notification);
		}

		/// <summary>
		/// Items are not looked up by id here; nothing happens.
		/// </summary>
		public virtual void PerformAction(string itemId, string action, string data, string text)
		{
		}

		public virtual void Uninitialize()
		{
		}

		protected void OnNotificationHandled(Notification notification)
		{
			if (NotificationHandled != null)
				NotificationHandled(this, new NotificationEventArgs(this, notification));
		}

		/// <summary>
		/// One visual with a caption and a text.
		/// </summary>
		protected static IEnumerable<NotificationVisual> Visual(string caption, string text)
		{
			return new NotificationVisual[] { new NotificationVisual { Caption = caption, Text = text } };
		}
	}
}
