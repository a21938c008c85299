using System;

namespace Sasl.Ntlm
{
	/// <summary>
	/// NTLM negotiate flags (MS-NLMP 2.2.2.5), as the messages carry them at their flags field.
	/// </summary>
	[Flags]
	public enum NtlmFlags : uint
	{
		NegotiateUnicode = 0x00000001,
		NegotiateOEM = 0x00000002,
		RequestTarget = 0x00000004,
		NegotiateNtlm = 0x00000200,
		NegotiateDomainSupplied = 0x00001000,
		NegotiateWorkstationSupplied = 0x00002000,
		NegotiateAlwaysSign = 0x00008000,
		TargetTypeDomain = 0x00010000,
		NegotiateExtendedSessionSecurity = 0x00080000,
		NegotiateTargetInfo = 0x00800000,
		NegotiateVersion = 0x02000000,
		Negotiate128 = 0x20000000
	}
}
