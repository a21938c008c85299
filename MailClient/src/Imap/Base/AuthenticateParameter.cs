using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

using Sasl;

namespace MailClient.Imap.Base
{
	/// <summary>
	/// Authentication parameter.
	/// </summary>
	public sealed class AuthenticateParameter : SpecialParameter, IDisposable
	{
		/// <summary>
		/// Authentication scheme
		/// </summary>
		private readonly ISaslMechanism scheme;
		
		/// <summary>
		/// Sasl client
		/// </summary>
		private readonly ISaslClient client;
		
		/// <summary>
		/// Challenge
		/// </summary>
		private byte[] challenge;
		
		/// <summary>
		/// Event when the literal is filled
		/// </summary>
		private AutoResetEvent eventLiteral;
		
		/// <summary>
		/// Use sasl-ir
		/// </summary>
		private readonly bool useInitialResponse;

		/// <summary>
		/// Initializes a new instance of the <see cref="AuthenticateParameter"/> class.
		/// </summary>
		/// <param name="scheme">Authenticate Scheme</param>
		/// <param name="credential">Credential</param>
		public AuthenticateParameter(ISaslMechanism scheme, IClientCredential credential, bool useInitialResponse)
		{
			this.scheme = scheme;
			this.client = scheme.CreateClient(credential, "imap");
			this.useInitialResponse = useInitialResponse;
			eventLiteral = new AutoResetEvent(false);
		}
		
		/// <summary>
		/// Destructor
		/// </summary>
		~AuthenticateParameter()
		{
			this.Dispose();
		}

		/// <summary>
		/// Disposes allocated data.
		/// </summary>
		public void Dispose()
		{
			if (eventLiteral != null) {
				eventLiteral.Close();
				eventLiteral = null;
			}
			
			GC.SuppressFinalize(this);
			return;
		}
		
		/// <summary>
		/// Gets the Scheme
		/// </summary>
		/// <value>The scheme.</value>
		public ISaslMechanism Scheme {
			get {
				return scheme;
			}
		}

		/// <summary>
		/// returns Scheme name.
		/// </summary>
		/// <returns>Scheme name</returns>
		public override string ToString()
		{
			return scheme.Name;
		}

		/// <summary>
		/// Output the AUTHENTICATE Command.
		/// </summary>
		/// <param name="wrStream">Output stream</param>
		/// <param name="command">pointer to command</param>
		/// <returns>True if continues</returns>
		public override bool Output(TextWriter wrStream, Command command)
		{
			// The order in this array matters: WaitAny returns 1 only when the command completes,
			// which ends the exchange, and returns 0 when Literal has stored a new challenge.
			WaitHandle[] hEvents = new WaitHandle[] {
				eventLiteral,
				command.CompletionEvent
			};

			try {
				string response;
				
				// SASL-IR
				if (this.useInitialResponse && client.HasInitialResponse) {
					response = Convert.ToBase64String(client.EvaluateChallenge(new byte[0]));
					// The trace hides the response because it carries encoded credentials.
					Trace.WriteLine(this.ToString() + " ***");
					wrStream.WriteLine(this.ToString() + " " + response);
					wrStream.Flush();
				} else {
					// SASL-LOGIN like
					Trace.WriteLine(this.ToString());
					wrStream.WriteLine(this.ToString());
					wrStream.Flush();
				}

				while (true) {
					// The AutoResetEvent clears itself after each wait, so each challenge set by
					// Literal releases exactly one response.
					if (WaitHandle.WaitAny(hEvents) == 1) {
						return false;
					}
					
					response = Convert.ToBase64String(client.EvaluateChallenge(challenge));
					Trace.WriteLine("C: ***");
					wrStream.WriteLine(response);
					wrStream.Flush();
				}
			} catch (SaslException) {
				// Aborts the authenticate process
				Trace.WriteLine("C: *");
				// A lone "*" line tells the server to cancel the authentication exchange.
				wrStream.WriteLine("*");
				wrStream.Flush();
			}
	
			// Only the abort path reaches here and returns true; normal completion returns false
			// from inside the loop.
			return true;
		}
		
		/// <summary>
		/// output the literal
		/// </summary>
		/// <param name="wrStream">Output stream</param>
		/// <param name="line">Base64 encoded challenge</param>
		public override void Literal(TextWriter wrStream, string line)
		{
			try {
				// The challenge is stored before the event is set, so the waiting Output loop
				// reads the new bytes.
				challenge = Convert.FromBase64String(line);
				eventLiteral.Set();
			} catch (SaslException) {
				// Aborts the authenticate process
				Trace.WriteLine("C: *");
				wrStream.WriteLine("*");
				wrStream.Flush();
			}
		}
	}
}
