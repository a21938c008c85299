// Stand-in: messages are not watched for replies in this program, so no missing reply is ever announced. It takes no notification.
using System.Collections.Generic;

namespace MailClient.UI.Notifications
{
	public class WatchForReplyNotificationHandler : NotificationHandler
	{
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
