using System;
using System.Net;

namespace MailClient.CalDav.ProtocolCommands
{
    /// <summary>
    /// Delete command http response.
    /// </summary>
    internal sealed class DeleteResponse : IResponse, IDisposable
    {
        private string statusMessage;
        private HttpStatusCode statusCode;

        /// <summary>
        /// Creates new response instance.
        /// </summary>
        /// <param name="response"></param>
        public DeleteResponse(HttpWebResponse response)
        {
            statusCode = response.StatusCode;
            statusMessage = response.StatusDescription;

            // Reads the status and closes the reply right away, so Dispose has nothing left to
            // release.
            response.Close();
        }

        /// <summary>
        /// Gets whether the request was successful.
        /// </summary>
        public bool Success
        {
            get
            {
                // A missing resource (404) counts as deleted, so deleting again reports success.
                return statusCode == HttpStatusCode.NoContent ||
                    statusCode == HttpStatusCode.NotFound ||
                    statusCode == HttpStatusCode.OK;
            }
        }

        /// <summary>
        /// Gets request status code.
        /// </summary>
        public HttpStatusCode StatusCode
        {
            get { return statusCode; }
        }

        /// <summary>
        /// Gets request status message.
        /// </summary>
        public string StatusMessage
        {
            get { return statusMessage; }
        }

        /// <summary>
        /// Disposes the object.
        /// </summary>
        public void Dispose()
        {
            //there's no resources to dispose
        }
    }
}
