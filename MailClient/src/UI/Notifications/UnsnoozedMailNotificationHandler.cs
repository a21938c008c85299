// Stand-in: messages are not snoozed in this program, so no snoozed message ever comes back to be announced. It takes no notification.
using System.Collections.Generic;

namespace MailClient.UI.Notifications
{
	public class UnsnoozedMailNotificationHandler : NotificationHandler
	{
		public UnsnoozedMailNotificationHandler(MailClient.UI.GUITrayIcon guiTrayIcon)
		{
		}

		public override bool IsCompatibleObject(Notification notification)
		{
			return false;
		}

		public override IEnumerable<NotificationVisual> GetVisual(Notification notification)
		{
			return new NotificationVisual[0];
		}
	}
}
