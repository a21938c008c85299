using System;

namespace MailClient.Storage.Synchronization
{
	/// <summary>
	/// What a synchronizer asks the local store to do after it moved items on the server.
	/// </summary>
	public enum MoveResult
	{
		/// <summary>
		/// The items are moved locally as well.
		/// </summary>
		Local,

		/// <summary>
		/// The move is done locally as a copy to the target followed by a remove.
		/// </summary>
		DeleteAndCopy
	}
}
