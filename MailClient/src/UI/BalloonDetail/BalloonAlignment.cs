namespace MailClient.UI.BalloonDetail
{
	/// <summary>
	/// The side of its anchor a detail balloon opens to.
	/// </summary>
	public enum BalloonAlignment
	{
		Left,
		Right
	}
}
