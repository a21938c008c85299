using System;

namespace netlib.Dns
{
	/// <summary>
	/// A look-up failed: no name server answered, or it answered with an error.
	/// </summary>
	[Serializable]
	public class DnsException : Exception
	{
		public DnsException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
