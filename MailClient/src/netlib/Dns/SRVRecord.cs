namespace netlib.Dns
{
	/// <summary>
	/// A service location: the host that offers the service and its port.
	/// </summary>
	public class SRVRecord
	{
		public SRVRecord(string nameNext, int port)
		{
			NameNext = nameNext;
			Port = port;
		}

		/// <summary>
		/// The target host, without the trailing dot.
		/// </summary>
		public string NameNext { get; private set; }

		public int Port { get; private set; }
	}
}
