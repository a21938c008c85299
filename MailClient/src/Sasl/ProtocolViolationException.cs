/*
 * Exception raised for a SASL protocol violation, built with or without a message passed on to
 * SaslException.
 */
using System;
using System.Security;

namespace Sasl
{
	#region SaslExceptions
	/// <summary>
	///  represents the <protocol-violation/> element (section 6.3.5)
	/// </summary>
	[Serializable]
	public class ProtocolViolationException : SaslException
	{
		public ProtocolViolationException()
		{ }

		public ProtocolViolationException(string message)
			: base(message)
		{ }

	}
	#endregion
}
