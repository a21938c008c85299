using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MailClient.UI.History.Provider
{
	/// <summary>
	/// One source of history entries for one owner. HistoryProvider runs Load on a worker thread;
	/// the entries found are handed out in batches through the update events.
	/// </summary>
	public abstract class BaseHistoryProvider
	{
		public event EventHandler<CommunicationHistoryUpdatedEventArgs> CommunicationHistoryUpdated;
		public event EventHandler<AttachmentHistoryUpdatedEventArgs> AttachmentHistoryUpdated;

		/// <summary>
		/// Whose history this provider looks up.
		/// </summary>
		public HistoryOwner Owner { get; set; }

		/// <summary>
		/// Looks the history up on the worker's thread. Returns the owner when the provider has
		/// finished, or null when the worker was cancelled.
		/// </summary>
		public abstract HistoryOwner Load(BackgroundWorker worker, DoWorkEventArgs e);

		protected void OnCommunicationHistoryUpdated(CommunicationHistoryUpdatedEventArgs e)
		{
			if (CommunicationHistoryUpdated != null)
				CommunicationHistoryUpdated(this, e);
		}

		protected void OnAttachmentHistoryUpdated(AttachmentHistoryUpdatedEventArgs e)
		{
			if (AttachmentHistoryUpdated != null)
				AttachmentHistoryUpdated(this, e);
		}
	}

	/// <summary>
	/// A provider of entries of one kind (communication or attachment entries).
	/// </summary>
	public abstract class BaseHistoryProvider<TItem> : BaseHistoryProvider
	{
		/// <summary>
		/// How many entries are handed out together.
		/// </summary>
		private const int BatchSize = 50;

		/// <summary>
		/// The entries of the owner's history. The sequence stops when the token is cancelled.
		/// </summary>
		public abstract IEnumerable<TItem> Load(HistoryOwner owner, CancellationToken token);

		public override HistoryOwner Load(BackgroundWorker worker, DoWorkEventArgs e)
		{
			CancellationTokenSource token = new CancellationTokenSource(false);
			List<TItem> batch = new List<TItem>();

			foreach (TItem item in Load(Owner, token))
			{
				if (worker.CancellationPending)
				{
					token.Cancel();
					e.Cancel = true;
					return null;
				}

				batch.Add(item);
				if (batch.Count == BatchSize)
				{
					publish(batch);
					batch = new List<TItem>();
				}
			}

			if (worker.CancellationPending)
			{
				e.Cancel = true;
				return null;
			}

			if (batch.Count > 0)
				publish(batch);

			return Owner;
		}

		private void publish(List<TItem> batch)
		{
			if (batch is List<CommunicationHistoryItem> communicationItems)
				OnCommunicationHistoryUpdated(new CommunicationHistoryUpdatedEventArgs(new CommunicationHistoryResult(Owner, communicationItems)));
			else if (batch is List<AttachmentHistoryItem> attachmentItems)
				OnAttachmentHistoryUpdated(new AttachmentHistoryUpdatedEventArgs(new AttachmentHistoryResult(Owner, attachmentItems)));
		}
	}
}
