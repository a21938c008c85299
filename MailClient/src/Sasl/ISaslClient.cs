using System.IO;

namespace Sasl
{
	/// <summary>
	/// The client side of one SASL exchange.
	/// </summary>
	public interface ISaslClient
	{
		/// <summary>
		/// True when the client speaks first; EvaluateChallenge is then called with an empty
		/// challenge for the initial response.
		/// </summary>
		bool HasInitialResponse { get; }

		/// <summary>
		/// Returns the response to the server's (decoded) challenge.
		/// </summary>
		byte[] EvaluateChallenge(byte[] challenge);

		/// <summary>
		/// True once the client has nothing more to send.
		/// </summary>
		bool IsComplete { get; }

		/// <summary>
		/// Wraps the connection in the security layer the exchange negotiated.
		/// </summary>
		Stream WrapStream(Stream stream);
	}
}
