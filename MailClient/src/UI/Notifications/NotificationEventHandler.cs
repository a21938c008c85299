/*
 * Signature of NotificationHandled; NotificationHandler passes itself as sender.
 */
namespace MailClient.UI.Notifications
{
	public delegate void NotificationEventHandler(object sender, NotificationEventArgs e);
}
