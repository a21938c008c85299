namespace MailClient.Mail
{
	/// <summary>
	/// A mail message: its envelope, its MIME structure and the headers of its top-level part.
	/// </summary>
	public interface IMail
	{
		IMailEnvelope Envelope { get; }

		IMimePart MimeStructure { get; }

		MailHeaderDictionary Headers { get; }

		/// <summary>
		/// Size of the whole message in octets, as it is transferred.
		/// </summary>
		long Size { get; }
	}
}
