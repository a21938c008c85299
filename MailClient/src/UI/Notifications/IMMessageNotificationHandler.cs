/*
 * The constructor subscribes to the IM manager's MessageReceived event and Uninitialize
 * unsubscribes, so the two go in pairs, or the handler stays subscribed and keeps posting. Each
 * received message goes to the Notifier, which hands it back here only if its Incoming flag is
 * set.
 */
using System.Collections.Generic;
using MailClient.IM;

namespace MailClient.UI.Notifications
{
	/// <summary>
	/// Incoming chat messages. The handler posts a notification for each message the IM manager
	/// receives; clicking it opens the chat with the sender.
	/// </summary>
	public class IMMessageNotificationHandler : NotificationHandler
	{
		public IMMessageNotificationHandler()
		{
			IMManager.Instance.MessageReceived += IMManager_MessageReceived;
		}

		public override bool IsCompatibleObject(Notification notification)
		{
			IIMMessage message = notification.Item as IIMMessage;
			return message != null && (message.Flags & IMFlags.Incoming) != 0;
		}

		public override IEnumerable<NotificationVisual> GetVisual(Notification notification)
		{
			IIMMessage message = (IIMMessage)notification.Item;
			// Falls back to the UIN when there is no contact or its display name is empty.
			string sender = message.UserIM != null && !string.IsNullOrEmpty(message.UserIM.DisplayName) ? message.UserIM.DisplayName : message.UserUIN;
			return Visual(sender, message.Message);
		}

		public override void PerformAction(Notification notification, string action, string data, string itemId = null, string text = null)
		{
			IIMMessage message = (IIMMessage)notification.Item;
			// Without a known contact no chat opens, but the notification is still marked handled.
			if (message.UserIM != null)
				IMManager.Instance.StartChat(message.Account, message.UserIM);

			base.PerformAction(notification, action, data, itemId, text);
		}

		public override void Uninitialize()
		{
			IMManager.Instance.MessageReceived -= IMManager_MessageReceived;
		}

		private void IMManager_MessageReceived(object sender, IMChatEventArgs e)
		{
			Notifier.Instance.AddNotification(e.Message, e.Account);
		}
	}
}
