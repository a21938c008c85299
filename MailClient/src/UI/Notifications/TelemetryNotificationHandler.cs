// Stand-in: the usage-statistics service does not exist here, so there is no consent to ask for. It takes no notification.
using System.Collections.Generic;

namespace MailClient.UI.Notifications
{
	public class TelemetryNotificationHandler : NotificationHandler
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
