using System;
using System.Collections.Generic;

namespace MailClient.Storage.Application
{
	/// <summary>
	/// Stores delegate calls and runs them in order when disposed; used with using, events are
	/// raised only when the scope ends.
	/// </summary>
	public class EventScope : IDisposable
	{
		private Queue<KeyValuePair<Delegate, object[]>> events = new Queue<KeyValuePair<Delegate, object[]>>();

		public void Enqueue(Delegate d, params object[] args)
		{
			events.Enqueue(new KeyValuePair<Delegate, object[]>(d, args));
		}

		void IDisposable.Dispose()
		{
			while (events.Count > 0)
			{
				KeyValuePair<Delegate, object[]> call = events.Dequeue();
				// An exception from one call stops the loop and the remaining calls are not run.
				call.Key.DynamicInvoke(call.Value);
			}
		}
	}
}
