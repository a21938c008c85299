/*
 * Wraps the reply to an ACL request by copying the HTTP status code and description and then
 * closing the response. Success accepts only 200 OK or 204 No Content.
 */
using System;
using System.Net;

namespace MailClient.CalDav.ProtocolCommands
{
	internal sealed class AclResponse : IResponse
	{
		private string statusMessage;
		private HttpStatusCode statusCode;

		#region properties

		public bool Success
		{
			get
			{
				return this.statusCode == HttpStatusCode.OK || this.statusCode == HttpStatusCode.NoContent;
			}
		}

		public HttpStatusCode StatusCode { get { return this.statusCode; } }

		public string StatusMessage { get { return this.statusMessage; } }
			
		#endregion

		#region Constructor

		public AclResponse(HttpWebResponse response)
		{
			this.statusCode = response.StatusCode;
			this.statusMessage = response.StatusDescription;
			// Closing here releases the connection, so callers hold only the copied values.
			response.Close();
		}
		#endregion

		#region IDisposable implementation
		public void Dispose()
		{
			// nothing for now
		}
		#endregion
	}
}
