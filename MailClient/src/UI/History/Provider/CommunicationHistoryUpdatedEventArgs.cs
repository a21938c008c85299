/*
 * Event data that carries one communication history result from a provider to listeners.
 */
using System;

namespace MailClient.UI.History.Provider
{
	public class CommunicationHistoryUpdatedEventArgs : EventArgs
	{

		private CommunicationHistoryResult result;

		public CommunicationHistoryUpdatedEventArgs(CommunicationHistoryResult result)
		{
			this.result = result;
		}

		public CommunicationHistoryResult Result
		{
			get
			{
				return result;
			}
		}
	}
}
