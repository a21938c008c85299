/*
 * Implements the client side of the EXTERNAL SASL mechanism. The client sends the credential's
 * user name as ASCII bytes in one response and then reports completion. The stream is passed
 * through with no security layer, and creating a server raises NotSupportedException.
 */
using Sasl;

namespace Sasl.Mechanisms {
  public sealed class External : ISaslMechanism {
    private class Client : ISaslClient {
      private IClientCredential credential;

      private bool done;

      public Client ( IClientCredential credential ) {
        this.credential = credential;
      }

      public bool HasInitialResponse {
        get {
          return true;
        }
      }

      /// <summary>
      /// Only an empty challenge is accepted. Any server data raises SaslException before the
      /// exchange is marked done.
      /// </summary>
      public byte[] EvaluateChallenge ( byte[] buffer ) {
        if ( buffer.Length > 0 ) {
          throw new SaslException( MailClient.Resources.SASL.Mechanisms.GotAnUnexpectedServer );
        }

        done = true;

        return System.Text.Encoding.ASCII.GetBytes( credential.UserName );
      }

      public bool IsComplete {
        get {
          return done;
        }
      }

      public System.IO.Stream WrapStream ( System.IO.Stream stream ) {
        return stream;
      }
    }

    public External ( ) { }

    public string Name {
      get {
        return "EXTERNAL";
      }
    }

    public ISaslClient CreateClient ( IClientCredential credential , string serviceType ) {
      return new Client( credential );
    }

    public ISaslServer CreateServer ( IServerAuthorizer authorizer ) {
      throw new System.NotSupportedException( );
    }
  }
}
