namespace netlib.Dns
{
	/// <summary>
	/// The records of one answer; the list of the other type is empty.
	/// </summary>
	public class DnsResponse
	{
		public DnsResponse(MXRecord[] mxRecords, SRVRecord[] srvRecords)
		{
			MXRecords = mxRecords;
			SRVRecords = srvRecords;
		}

		public MXRecord[] MXRecords { get; private set; }

		public SRVRecord[] SRVRecords { get; private set; }
	}
}
