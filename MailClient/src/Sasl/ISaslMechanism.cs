namespace Sasl
{
	/// <summary>
	/// A SASL mechanism: its registered name and the client or server side of one exchange.
	/// </summary>
	public interface ISaslMechanism
	{
		/// <summary>
		/// The mechanism's registered name, as servers list it (for example "CRAM-MD5").
		/// </summary>
		string Name { get; }

		/// <summary>
		/// Creates the client side of one exchange.
		/// </summary>
		/// <param name="credential">The client's credentials.</param>
		/// <param name="serviceType">The protocol being authenticated ("imap", "smtp", ...).</param>
		ISaslClient CreateClient(IClientCredential credential, string serviceType);

		/// <summary>
		/// Creates the server side of one exchange.
		/// </summary>
		ISaslServer CreateServer(IServerAuthorizer authorizer);
	}
}
