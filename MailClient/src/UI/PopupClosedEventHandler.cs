namespace MailClient.UI
{
	/// <summary>
	/// Signature for handlers notified after a popup has closed.
	/// </summary>
	public delegate void PopupClosedEventHandler(object sender, PopupClosedEventArgs e);
}
