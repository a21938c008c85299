/*
 * Declared in ascending order, so later members compare greater.
 */
namespace MailClient.UI.Notifications
{
	public enum NotificationPriorty
	{
		Lowest,
		Low,
		Normal,
		High,
		Highest
	}
}
