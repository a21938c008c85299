namespace MailClient.UI.History
{
	/// <summary>
	/// What an attachment history is sorted by.
	/// </summary>
	public enum AttachmentHistorySortType
	{
		Date,
		Filename
	}
}
