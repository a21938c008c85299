namespace MailClient.UI.History
{
	/// <summary>
	/// The kind of a communication history entry.
	/// </summary>
	public enum CommunicationHistoryItemType
	{
		Email,
		IM,
		Call
	}
}
