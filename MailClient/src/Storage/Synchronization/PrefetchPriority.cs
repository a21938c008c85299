using System;

namespace MailClient.Storage.Synchronization
{
	/// <summary>
	/// The order of a prefetch among other fetches.
	/// </summary>
	public enum PrefetchPriority
	{
		Foreground
	}
}
