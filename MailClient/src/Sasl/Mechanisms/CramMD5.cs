/*
 * Answers a CRAM-MD5 challenge. The server's challenge bytes are hashed with HMAC-MD5, keyed by
 * the password's ISO-8859-1 bytes. The reply is the user name, a space and the digest as 32
 * lowercase hex digits, all encoded back to ISO-8859-1. CreateClient gives each authentication its
 * own Client, whose done flag permits only one challenge.
 */
namespace Sasl.Mechanisms {
	using System;
	using System.IO;
	using System.Text;
	using System.Security.Cryptography;
	using MailClient.Resources.SASL;

	/// <summary>
	/// Implements the CRAM-MD5 authentication mechanism.
	/// </summary>
	/// <remarks>
	/// CRAM-MD5 is a HMAC authentication mechanism.
	/// </remarks>
	public sealed class CramMD5 : ISaslMechanism {
		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		public CramMD5() {}

		public string Name {
			get { return "CRAM-MD5"; }
		}

		public ISaslClient CreateClient(IClientCredential credential, string serviceType) {
			return new Client(credential);
		}

		private class Client : ISaslClient {
			private static Encoding encoding = Encoding.GetEncoding("iso-8859-1");

			private IClientCredential credential;

			private bool done;

			public Client(IClientCredential credential) {
				this.credential = credential;
			}

			/// <summary>
			/// The client sends nothing first and waits for the server's challenge before
			/// EvaluateChallenge is called.
			/// </summary>
			public bool HasInitialResponse { get { return false; } }

			public byte[] EvaluateChallenge(byte[] sharedSecret) {
				char[] hex = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'a', 'b', 'c', 'd', 'e', 'f' };

				HMACMD5 hmac = new HMACMD5(encoding.GetBytes(this.credential.Password));
				byte[] digest;
				StringBuilder response;

				// A second challenge is rejected, since the exchange has a single round.
				if(this.done) {
					throw new SaslException(MailClient.Resources.SASL.Mechanisms.GotTheSharedSecretTwice);
				}
				this.done = true;

				digest = hmac.ComputeHash(sharedSecret);
				response = new StringBuilder(this.credential.UserName + " ");
				foreach(byte n in digest) {
					// The high nibble goes first, so byte 0x3A gives hex[3] then hex[10], which is
					// "3a".
					response.Append(hex[n >> 4]);
					response.Append(hex[n & 0xf]);
				}

				return encoding.GetBytes(response.ToString());
			}

			public bool IsComplete { get { return this.done; } }

			public Stream WrapStream(Stream stream) {
				return stream;
			}
		}

		public ISaslServer CreateServer(IServerAuthorizer authorizer) {
			throw new NotImplementedException();
		}
	}
}
