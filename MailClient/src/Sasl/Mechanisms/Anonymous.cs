/*
 * Implements the client side of the SASL ANONYMOUS mechanism. The client sends a string made from
 * the user name and the domain joined by "@" as its initial response, and the exchange is then
 * complete. Creating a server throws NotSupportedException.
 */
using System;
using System.Text;
using MailClient.Resources.SASL;
using System.IO;

namespace Sasl.Mechanisms
{
    public sealed class Anonymous : ISaslMechanism
    {
        #region Client

        private class Client : ISaslClient
        {
            #region Private members

            private string email;
            private bool done = false;

            #endregion

            public Client(IClientCredential credential)
            {
                // The string is fixed from the credential at construction, and a null part
                // concatenates as empty.
                email = credential.UserName + "@" + credential.Domain;
            }

            #region ISaslClient Members

            public bool HasInitialResponse
            {
                get { return true; }
            }

            public byte[] EvaluateChallenge(byte[] buffer)
            {
                // Since the response is sent initially, only an empty challenge is accepted, and
                // any server data raises SaslException.
                if (buffer.Length != 0)
                    throw new SaslException(MailClient.Resources.SASL.Mechanisms.GotAnUnexpectedServer);

                // One evaluation completes the exchange, and a later call returns the same bytes
                // again.
                done = true;

                return Encoding.ASCII.GetBytes(email);
            }

            public bool IsComplete
            {
                get { return done; }
            }

            public Stream WrapStream(Stream stream)
            {
                // No security layer is negotiated, so the stream comes back unchanged.
                return stream;
            }

            #endregion
        }

        #endregion

        #region Constructor

        public Anonymous()
        {
        }

        #endregion

        #region ISaslMechanism Members

        public string Name
        {
            get { return "ANONYMOUS"; }
        }

        public ISaslClient CreateClient(IClientCredential credential, string serviceType)
        {
            return new Client(credential);
        }

        public ISaslServer CreateServer(IServerAuthorizer authorizer)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
