using MailClient.UI;
using MailClient.UI.Notifications;

namespace MailClient
{
	public static partial class Program
	{
		static partial void InitializeNotifications()
		{
			Notifier.Initialize();
			Notifier.Instance.InitNotificationHandlers(GUITrayIcon.Instance);
			Notifier.Instance.ShowNotifications();
		}

		static partial void UninitializeNotifications()
		{
			Notifier.Uninitialize();
		}
	}
}
