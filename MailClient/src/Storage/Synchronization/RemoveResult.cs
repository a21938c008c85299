using System;

namespace MailClient.Storage.Synchronization
{
	/// <summary>
	/// What a synchronizer asks the local store to do after it removed items on the server.
	/// </summary>
	public enum RemoveResult
	{
		/// <summary>
		/// The items are removed locally now.
		/// </summary>
		Local,

		/// <summary>
		/// The removal is pending on the server; the items stay until it completes.
		/// </summary>
		RemovePending
	}
}
