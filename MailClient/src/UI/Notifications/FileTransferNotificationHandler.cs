/*
 * Posts a notification for each incoming file offer that the chat file transfer manager raises,
 * and shows it as a popup with the sender and the file name. The constructor subscribes to that
 * event, and Uninitialize must undo the subscription.
 */
using System.Collections.Generic;
using MailClient.IM;

namespace MailClient.UI.Notifications
{
	/// <summary>
	/// Files a chat contact offers. The handler posts a notification for each offer the file
	/// transfer manager announces; clicking it brings the program to the front.
	/// </summary>
	public class FileTransferNotificationHandler : NotificationHandler
	{
		public FileTransferNotificationHandler()
		{
			IMManager.Instance.FileTransferManager.IncomingTransferRequested += FileTransferManager_IncomingTransferRequested;
		}

		public override bool IsCompatibleObject(Notification notification)
		{
			return notification.Item is FileTransferInfo;
		}

		public override IEnumerable<NotificationVisual> GetVisual(Notification notification)
		{
			FileTransferInfo info = (FileTransferInfo)notification.Item;
			// An offer without a sender gets an empty caption instead of failing.
			string sender = info.From == null ? string.Empty : info.From.DisplayName;
			return Visual(sender, info.FileName);
		}

		public override void PerformAction(Notification notification, string action, string data, string itemId = null, string text = null)
		{
			GUITrayIcon.Instance.ActivateApplication();
			// The base call raises NotificationHandled, which takes the notification away once the
			// program is in front.
			base.PerformAction(notification, action, data, itemId, text);
		}

		public override void Uninitialize()
		{
			// Without this, the manager's event keeps a reference to the handler.
			IMManager.Instance.FileTransferManager.IncomingTransferRequested -= FileTransferManager_IncomingTransferRequested;
		}

		private void FileTransferManager_IncomingTransferRequested(object sender, FileTransferRequestEventArgs e)
		{
			// Without a sender, a null account is passed.
			Notifier.Instance.AddNotification(e.Info, e.Info.From == null ? null : e.Info.From.BoundAccount);
		}
	}
}
