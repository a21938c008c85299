using System;

namespace MailClient.UI.History.Provider
{
	/// <summary>
	/// Args for history completed event
	/// </summary>
	public class HistoryCompletedEventArgs : EventArgs
	{
		/// <summary>
		/// The owner
		/// </summary>
		private HistoryOwner owner;

		/// <summary>
		/// Initializes a new instance of the <see cref="HistoryCompletedEventArgs" /> class.
		/// </summary>
		/// <param name="owner">The owner.</param>
		public HistoryCompletedEventArgs(HistoryOwner owner)
		{
			// The owner is kept as given and may be null.
			this.owner = owner;
		}

		/// <summary>
		/// Gets the owner.
		/// </summary>
		public HistoryOwner Owner
		{
			get { return owner; }
		}
	}
}
