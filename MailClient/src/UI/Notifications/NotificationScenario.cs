namespace MailClient.UI.Notifications
{
	/// <summary>
	/// What a notification is about, which decides how insistently it is shown.
	/// </summary>
	public enum NotificationScenario
	{
		Default,
		Reminder
	}
}
