// Stand-in: the product activation service does not exist here, so there is no activation to ask for. It takes no notification.
using System.Collections.Generic;

namespace MailClient.UI.Notifications
{
	public class ActivationNotificationHandler : NotificationHandler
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
