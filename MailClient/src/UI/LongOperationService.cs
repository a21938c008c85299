using System;
using System.Threading;

namespace MailClient.UI
{
	/// <summary>
	/// Runs an operation that may take long (a call to a server) on a thread of the pool, so the
	/// window that started it stays responsive. The operation reports its own result.
	/// </summary>
	public class LongOperationService
	{
		public void InitOperation(string caption, Action<CancellationToken> operation)
		{
			CancellationTokenSource cancellation = new CancellationTokenSource();
			ThreadPool.QueueUserWorkItem(state =>
			{
				using (cancellation)
				{
					operation(cancellation.Token);
				}
			});
		}
	}
}
