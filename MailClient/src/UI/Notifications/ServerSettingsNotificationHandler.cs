// Stand-in: settings sent by the update server do not exist here, so there is nothing to announce. It takes no notification.
using System.Collections.Generic;

namespace MailClient.UI.Notifications
{
	public class ServerSettingsNotificationHandler : NotificationHandler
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
