// Stand-in: the OAuth sign-in services do not exist here, so no sign-in is ever asked for. It takes no notification.
using System.Collections.Generic;

namespace MailClient.UI.Notifications
{
	public class OAuthNotificationHandler : NotificationHandler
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
