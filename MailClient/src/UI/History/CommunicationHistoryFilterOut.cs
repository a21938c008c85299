using System;

namespace MailClient.UI.History
{
	/// <summary>
	/// The directions and kinds of entries a communication history leaves out; Nothing shows all.
	/// </summary>
	[Flags]
	public enum CommunicationHistoryFilterOut
	{
		Nothing = 0,
		Incoming = 1,
		Outgoing = 2,
		Email = 4,
		Call = 8,
		IM = 16
	}
}
