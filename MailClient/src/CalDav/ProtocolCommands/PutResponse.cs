using System;
using System.Net;

namespace MailClient.CalDav.ProtocolCommands
{
	/// <summary>
	/// The reply to a PUT: the address written and the new ETag when the server gave one. A failed
	/// precondition (412) means the resource changed on the server, or exists already.
	/// </summary>
	internal sealed class PutResponse : IResponse
	{
		private HttpStatusCode statusCode;
		private string statusMessage;
		private string etag;
		private string uri;

		public PutResponse(HttpWebResponse response, PutCommand command)
		{
			statusCode = response.StatusCode;
			statusMessage = response.StatusDescription;
			etag = response.Headers["ETag"];
			uri = command.Uri.AbsoluteUri;
			response.Close();
		}

		public bool Success
		{
			get
			{
				return statusCode == HttpStatusCode.Created ||
					statusCode == HttpStatusCode.NoContent ||
					statusCode == HttpStatusCode.OK;
			}
		}

		public HttpStatusCode StatusCode
		{
			get { return statusCode; }
		}

		public string StatusMessage
		{
			get { return statusMessage; }
		}

		public string ETag
		{
			get { return etag; }
		}

		public string Uri
		{
			get { return uri; }
		}

		public void Dispose()
		{
		}
	}
}
