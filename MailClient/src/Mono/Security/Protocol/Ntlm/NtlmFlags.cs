/*
 * Combinable bit flags for the options carried in NTLM negotiation messages.
 */
using System;

namespace Mono.Security.Protocol.Ntlm
{
	[Flags]
	public enum NtlmFlags : int
	{
		NegotiateUnicode = 0x00000001,
		NegotiateOem = 0x00000002,
		RequestTarget = 0x00000004,
		NegotiateNtlm = 0x00000200,
		NegotiateDomainSupplied = 4096,
		NegotiateWorkstationSupplied = 8192,
		NegotiateAlwaysSign = 32768,
		NegotiateNtlm2Key = 524288,
		Negotiate128 = 536870912,
		/// <summary>
		/// The underlying type is int, so the top bit, 0x80000000, can only be written as this
		/// negative value.
		/// </summary>
		Negotiate56 = -2147483648,
	}
}
