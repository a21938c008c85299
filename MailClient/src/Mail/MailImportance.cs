namespace MailClient.Mail
{
	/// <summary>
	/// Importance of a message. The values are stored, and a message sorts from low to high.
	/// </summary>
	public enum MailImportance
	{
		Low = -1,
		Normal = 0,
		High = 1
	}
}
