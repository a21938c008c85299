namespace MailClient.Mail
{
	/// <summary>
	/// Content-Transfer-Encoding of a part. Unknown is used for multiparts and for parts whose
	/// encoding has not been read; Other for any encoding not listed here.
	/// </summary>
	public enum ContentTransferEncoding
	{
		Unknown,
		SevenBit,
		EightBit,
		Base64,
		QuotedPrintable,
		Other
	}
}
