namespace MailClient.Imap.Base
{
	/// <summary>
	/// The capabilities the server announced, untagged or in a [CAPABILITY ...] response code.
	/// </summary>
	public sealed class CapabilityNotification : Notification
	{
		private readonly ImapCapabilities capabilities;

		public CapabilityNotification(string line)
			: base("CAPABILITY")
		{
			this.capabilities = new ImapCapabilities(line);
		}

		public ImapCapabilities Capabilities
		{
			get { return this.capabilities; }
		}
	}
}
