namespace MailClient.Collections.Concurrent
{
	/// <summary>
	/// The framework's lock-free queue with Clear, which it lacks on .NET Framework.
	/// </summary>
	public class ConcurrentQueue<T> : System.Collections.Concurrent.ConcurrentQueue<T>
	{
		public void Clear()
		{
			T item;
			while (TryDequeue(out item))
			{
			}
		}
	}
}
