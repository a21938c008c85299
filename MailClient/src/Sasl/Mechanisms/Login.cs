using System;
using System.Text;
using System.IO;

namespace Sasl.Mechanisms {
  /// <summary>
  /// An implementation of the LOGIN mechanism that combines cleartext
  /// authentication and identification.
  /// </summary>
  /// <remarks>
  /// <para>
  /// This mechanism is not well authorized through IETF. As there is no
  /// standardized method for this mechanism, it is always necessary for the
  /// client to provide its username and password in the clear, which isn't
  /// always safe. Authorization IDs will never be chainable with this
  /// mechanism.
  /// </para>
  /// </remarks>
  public sealed class Login : ISaslMechanism {
    /// <summary>
    /// Gets the name of the mechanism.
    /// </summary>
    public string Name {
      get { return "LOGIN"; }
    }

    /// <summary>
    /// Creates an instance of the mechanism for a client.
    /// </summary>
    /// <param name="credential">The client's credentials.</param>
    /// <param name="serviceType">
    /// The type of service being authenticated (such as "HTTP", "sendmail",
    /// etc.). Not used in this mechanism.
    /// </param>
    /// <returns>An instance of the mechanism for a client.</returns>
    public ISaslClient CreateClient(IClientCredential credential,
        string serviceType) {
      return new Client(credential);
    }

    /// <summary>
    /// Creates an instance of the mechanism for a server.
    /// </summary>
    /// <param name="authorizer">
    /// An IServerAuthorizer which can determine whether or not the credentials
    /// supplied by the user should be granted access.
    /// </param>
    /// <remarks>
    /// <para>
    /// There is no standardized protocol for LOGIN, so no method for
    /// implementing a server of this mechanism is supplied here.
    /// </para>
    /// </remarks>
    public ISaslServer CreateServer(IServerAuthorizer authorizer) {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Client side: sends the user name on the first challenge and the password on the second,
    /// ignoring the challenge content.
    /// </summary>
    private class Client : ISaslClient {
      /// <summary>
      /// ISO-8859-1 encodes one byte per character; characters outside Latin-1 cannot be
      /// represented as sent.
      /// </summary>
      private static Encoding encoding = Encoding.GetEncoding("iso-8859-1");
      private IClientCredential credential;
      private int step;

      public Client(IClientCredential credential) {
        this.credential = credential;
      }

      /// <summary>
      /// No initial response, so the user name is only sent after the server's first challenge.
      /// </summary>
      public bool HasInitialResponse {
        get { return false; }
      }

      public byte[] EvaluateChallenge(byte[] challenge) {
        switch (step) {
          case 0:
            step = 1;
            return encoding.GetBytes(credential.UserName);
          case 1:
            step = 2;
            return encoding.GetBytes(credential.Password);
          // Any third challenge is an error, because the exchange ends after the password.
          default:
            throw new SaslException("Got an unexpected server response.");
        }
      }

      /// <summary>
      /// Complete once the password has been returned, whether or not the server accepted it.
      /// </summary>
      public bool IsComplete {
        get { return step == 2; }
      }

      /// <summary>
      /// LOGIN gives no integrity or privacy layer, so the stream is passed back unchanged.
      /// </summary>
      public Stream WrapStream(Stream stream) {
        return stream;
      }
    }
  }
}
