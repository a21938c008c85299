/*
 * Wraps an account configuration in a Notification, passing null as the second base-constructor
 * argument.
 */
namespace MailClient.UI.Notifications
{
	public class OAuthNotification : Notification
	{
		public OAuthNotification(MailClient.Accounts.IAccountConfiguration configuration) : base(configuration, null)
		{
		}
	}
}
