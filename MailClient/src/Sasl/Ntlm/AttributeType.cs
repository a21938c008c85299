namespace Sasl.Ntlm
{
	/// <summary>
	/// Types of the attribute/value pairs in a challenge's target information (MS-NLMP 2.2.2.1).
	/// </summary>
	public enum AttributeType : ushort
	{
		EndOfList = 0,
		NetBiosComputerName = 1,
		NetBiosDomainName = 2,
		DnsComputerName = 3,
		DnsDomainName = 4,
		DnsTreeName = 5,
		Flags = 6,
		Timestamp = 7
	}
}
