/*
 * Carries a finished command's outcome to event handlers: a non-faulted status through the first
 * constructor, or an exception through the second, which sets the status to Faulted.
 */
using System;

namespace MailClient.Commands
{
	public class CompletionEventArgs : EventArgs
	{
		private readonly CompletionStatus completionStatus;
		private readonly Exception exception;

		public CompletionEventArgs(CompletionStatus completionStatus)
		{
			// Faulted is reserved for the exception constructor, so a Faulted status only arises
			// there.
			if (completionStatus == CompletionStatus.Faulted)
			{
				throw new ArgumentOutOfRangeException("completionStatus");
			}
			this.completionStatus = completionStatus;
		}

		public CompletionEventArgs(Exception exception)
		{
			this.completionStatus = CompletionStatus.Faulted;
			this.exception = exception;
		}

		public CompletionStatus CompletionStatus
		{
			get
			{
				return this.completionStatus;
			}
		}

		public Exception Exception
		{
			get
			{
				return this.exception;
			}
		}
	}
}
