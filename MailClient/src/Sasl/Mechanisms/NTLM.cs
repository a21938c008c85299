/*
 * Client side of the NTLM SASL mechanism, a three-message exchange. messageType holds the step. At
 * 1 it sends a negotiate message, and the server's opening challenge must be empty. At 2 it parses
 * the server challenge and answers with an authenticate message. At 3 the exchange is complete. No
 * security layer is added to the stream, and server mode throws NotSupportedException.
 */
using System;
using System.IO;
using System.Text;
using MailClient.Resources.SASL;
using Microsoft.Win32;
using Sasl.Ntlm;


namespace Sasl.Mechanisms
{
	public sealed class Ntlm : ISaslMechanism
	{
		private class Client : ISaslClient
		{
			private static Encoding encoding = Encoding.GetEncoding("iso-8859-1");
			private IClientCredential credential;
			private int messageType;
			private NtlmFlags ntlmFlags;

			public Client(IClientCredential credential)
			{
				this.credential = credential;
				messageType = 1;
				// These are the features requested up front. The server's challenge can narrow
				// them later.
				ntlmFlags = NtlmFlags.RequestTarget | NtlmFlags.NegotiateExtendedSessionSecurity | NtlmFlags.Negotiate128;
			}

			public bool HasInitialResponse
			{
				get { return true; }
			}

			public byte[] EvaluateChallenge(byte[] buffer)
			{
				try
				{
					switch (messageType)
					{
						case 1:
							// HasInitialResponse is true, so the first call expects an empty
							// buffer. Any data here is treated as an unexpected server reply.
							if (buffer.Length != 0)
								throw new SaslException(MailClient.Resources.SASL.Mechanisms.GotAnUnexpectedServer);
							messageType = 2;
							var negotiateMessage = new NegotiateMessage();
							negotiateMessage.Domain = credential.Domain;
							negotiateMessage.Flags |= ntlmFlags;
							return negotiateMessage.GetBytes();
						case 2:
							messageType = 3;
							var challengeMessage = new ChallengeMessage(buffer);
							// We can't assume that all the features we try to negotiate will
							// be supported so check against what the server has given us in
							// the Challenge message.
							ntlmFlags &= challengeMessage.Flags;
							// The local machine name is sent as the workstation. The flags passed
							// are the intersection of those requested and those offered.
							var authenticateMessage = new AuthenticateMessage(challengeMessage, credential.Domain, Environment.MachineName, credential.UserName, credential.Password, ntlmFlags);
							return authenticateMessage.GetBytes();
						default:
							throw new SaslException(MailClient.Resources.SASL.Mechanisms.GotAnUnexpectedServer);
					}
				}
				catch (ArgumentException ex)
				{
					// Parsing errors surface as ArgumentException. They end the exchange, marking
					// it complete, and are rethrown as a protocol violation.
					messageType = 3;
					throw new ProtocolViolationException(ex.Message);
				}
			}

			public bool IsComplete
			{
				get { return messageType == 3; }
			}

			public Stream WrapStream(Stream stream)
			{
				return stream;
			}
		}

		public Ntlm()
		{
		}

		public string Name
		{
			get { return "NTLM"; }
		}

		public ISaslClient CreateClient(IClientCredential credential, string serviceType)
		{
			// serviceType is not used by this mechanism.
			return new Client(credential);
		}

		public ISaslServer CreateServer(IServerAuthorizer authorizer)
		{
			throw new NotSupportedException();
		}
	}
}
