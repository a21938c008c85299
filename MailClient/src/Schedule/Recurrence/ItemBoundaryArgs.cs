using System;

namespace MailClient.Schedule.Recurrence {
	/// <summary>
	/// Allows overriden events to get notified upon boundary changes.
	/// </summary>
	public class ItemBoundaryArgs : EventArgs {

		/// <summary>
		/// Both values are fixed at construction and nothing checks that start precedes end, so
		/// receivers take them as given.
		/// </summary>
		DateTime startBoundary;
		DateTime endBoundary;

		/// <summary>
		/// Gets the new boundaries of the event.
		/// </summary>
		public DateTime StartBoundary {
			get { return startBoundary; }
		}

		/// <summary>
		/// Gets the new boundaries of the event.
		/// </summary>
		public DateTime EndBoundary {
			get { return endBoundary; }
		}

		/// <summary>
		/// Initializes a new instance of ItemBoundaryArgs.
		/// </summary>
		public ItemBoundaryArgs(DateTime startBoundary, DateTime endBoundary) {
			this.startBoundary = startBoundary;
			this.endBoundary = endBoundary;
		}
	}
}
