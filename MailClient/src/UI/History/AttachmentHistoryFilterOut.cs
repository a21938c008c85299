using System;

namespace MailClient.UI.History
{
	/// <summary>
	/// The directions of attachments an attachment history leaves out; Nothing shows all.
	/// </summary>
	[Flags]
	public enum AttachmentHistoryFilterOut
	{
		Nothing = 0,
		Incoming = 1,
		Outgoing = 2
	}
}
