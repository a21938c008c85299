using System;

namespace Sasl
{
	/// <summary>
	/// Defines a general SASL error.
	/// </summary>
	[Serializable()]
	public class SaslException : Exception
	{
		/// <summary>
		/// Defines a general SASL error.
		/// </summary>
		public SaslException()
			: base()
		{ }

		/// <summary>
		/// Defines a general SASL error.
		/// </summary>
		/// <param name="message">Error message.</param>
		public SaslException(string message) : base(message) { }
	}
}
