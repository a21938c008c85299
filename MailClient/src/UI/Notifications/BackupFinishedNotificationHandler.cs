// Stand-in: the backup runs only on macOS (launchd), so no finished backup is announced here. It takes no notification.
using System.Collections.Generic;

namespace MailClient.UI.Notifications
{
	public class BackupFinishedNotificationHandler : NotificationHandler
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
