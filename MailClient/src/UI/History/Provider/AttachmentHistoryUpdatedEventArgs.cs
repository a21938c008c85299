/*
 * Event data that carries one attachment history result from a provider to listeners.
 */
using System;

namespace MailClient.UI.History.Provider
{
	public class AttachmentHistoryUpdatedEventArgs : EventArgs
	{
		private AttachmentHistoryResult result;

		public AttachmentHistoryUpdatedEventArgs(AttachmentHistoryResult result)
		{
			this.result = result;
		}

		public AttachmentHistoryResult Result
		{
			get
			{
				return result;
			}
		}
	}
}
