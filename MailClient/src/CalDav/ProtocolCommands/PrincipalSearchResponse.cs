/*
 * Wraps the HTTP response to a CalDAV principal search and counts it as parsed only when the
 * server answers with status 207 Multi-Status.
 */
using System;
using System.Net;

namespace MailClient.CalDav.ProtocolCommands
{
    internal sealed class PrincipalSearchResponse : XmlResponse
    {
        private const HttpStatusCode MultiStatus = (HttpStatusCode)207;

        internal PrincipalSearchResponse(HttpWebResponse response)
            : base(response) { }

        public override bool Success
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public override HttpStatusCode StatusCode
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public override string StatusMessage
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        protected override bool ParseResponse(HttpWebResponse response)
        {
            // A null response or any other status, including a plain 200, returns false, so only a
            // multi-status answer is accepted as a search result.
            return (response != null && response.StatusCode == MultiStatus);
        }
    }
}
