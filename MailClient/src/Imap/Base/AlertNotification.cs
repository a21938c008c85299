namespace MailClient.Imap.Base
{
	/// <summary>
	/// An [ALERT] that the server wants shown to the user.
	/// </summary>
	public sealed class AlertNotification : Notification
	{
		private readonly string message;

		public AlertNotification(string message)
			: base("ALERT")
		{
			this.message = message;
		}

		public string Message
		{
			get { return this.message; }
		}
	}
}
