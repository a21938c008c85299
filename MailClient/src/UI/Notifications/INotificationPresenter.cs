namespace MailClient.UI.Notifications
{
	/// <summary>
	/// Puts notifications on the screen.
	/// </summary>
	public interface INotificationPresenter
	{
		/// <summary>
		/// Shows the notification as its handler describes it; the presenter plays the sound file
		/// when one is given.
		/// </summary>
		bool ShowNotification(INotificationHandler handler, Notification notification, string soundPath = null);

		void RemoveNotification(INotificationHandler handler, Notification notification);

		void Uninitialize();
	}
}
