using System;
using System.Collections.Generic;
using MailClient.Commands;

namespace MailClient.Imap.Sync
{
	/// <summary>
	/// One piece of synchronizer work run on the account's synchronization queue. Callers that
	/// want the same work done while it still waits in the queue attach their completion callback
	/// to it instead of queueing it again.
	/// </summary>
	internal class SynchronizerCommand : MailClient.Commands.Command
	{
		private readonly Action<WorkerStatus> action;
		private readonly List<Action<CompletionEventArgs>> completions;
		private bool started;

		public SynchronizerCommand(Action<WorkerStatus> action)
		{
			this.action = action;
			this.completions = new List<Action<CompletionEventArgs>>();
			this.Completed += this.OnCompleted;
		}

		/// <summary>
		/// Adds a callback run when the command ends. Returns false once the command has started,
		/// so the caller knows its request would come too late for this run.
		/// </summary>
		public bool AddCompletion(Action<CompletionEventArgs> completed)
		{
			lock (this.completions)
			{
				if (this.started) return false;
				if (completed != null) this.completions.Add(completed);
				return true;
			}
		}

		/// <summary>
		/// Ends a command that never got into a queue, as aborted.
		/// </summary>
		public void CompleteUnrun()
		{
			this.OnCompleted(this, new CompletionEventArgs(CompletionStatus.Aborted));
		}

		public override void Execute(WorkerStatus status)
		{
			lock (this.completions)
			{
				this.started = true;
			}
			this.action(status);
		}

		private void OnCompleted(object sender, CompletionEventArgs e)
		{
			List<Action<CompletionEventArgs>> callbacks;
			lock (this.completions)
			{
				this.started = true;
				callbacks = new List<Action<CompletionEventArgs>>(this.completions);
				this.completions.Clear();
			}
			foreach (Action<CompletionEventArgs> callback in callbacks)
			{
				callback(e);
			}
		}
	}
}
