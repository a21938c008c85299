namespace netlib.Dns
{
	/// <summary>
	/// The record types that are looked up.
	/// </summary>
	public enum DnsRecordType
	{
		MX,
		SRV
	}
}
