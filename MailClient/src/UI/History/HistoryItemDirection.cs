namespace MailClient.UI.History
{
	/// <summary>
	/// Whether a history entry came from the contact or went to the contact.
	/// </summary>
	public enum HistoryItemDirection
	{
		Incoming,
		Outgoing
	}
}
