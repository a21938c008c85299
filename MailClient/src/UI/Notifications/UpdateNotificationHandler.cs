// Stand-in: the update service does not exist here (the update manager never finds an update), so there is no update to announce. It takes no notification.
using System.Collections.Generic;

namespace MailClient.UI.Notifications
{
	public class UpdateNotificationHandler : NotificationHandler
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
