namespace Sasl.Ntlm
{
	/// <summary>
	/// The message type that follows the "NTLMSSP" signature.
	/// </summary>
	public enum NtlmMessageType : uint
	{
		Negotiate = 1,
		Challenge = 2,
		Authenticate = 3
	}
}
