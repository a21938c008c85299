// Stand-in: chat channels (group chats) are not offered here, so there are no channel messages to announce. It takes no notification.
using System.Collections.Generic;

namespace MailClient.UI.Notifications
{
	public class ChatChannelMessageNotificationHandler : NotificationHandler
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
