namespace MailClient.UI
{
	/// <summary>
	/// Signature for handlers of a popup cancel notification.
	/// </summary>
	public delegate void PopupCancelEventHandler(object sender, PopupCancelEventArgs e);
}
