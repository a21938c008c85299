using System;

namespace MailClient.Storage.Synchronization
{
	/// <summary>
	/// What a prefetch fetches from the server.
	/// </summary>
	public enum PrefetchType
	{
		BodyAndAttachments
	}
}
