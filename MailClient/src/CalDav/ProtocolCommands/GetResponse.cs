using System;
using System.IO;
using System.Net;
using MailClient.iCalendar;

namespace MailClient.CalDav.ProtocolCommands
{
	/// <summary>
	/// A calendar resource as the server sent it: the parsed calendar, its address and its ETag
	/// (the listing's, else the one of the reply).
	/// </summary>
	internal sealed class GetResponse : IResponse
	{
		private HttpStatusCode statusCode;
		private string statusMessage;
		private Calendar calendar;
		private string etag;
		private string uri;

		public GetResponse(HttpWebResponse response, GetCommand command)
		{
			statusCode = response.StatusCode;
			statusMessage = response.StatusDescription;
			uri = command.Uri.AbsoluteUri;
			etag = string.IsNullOrEmpty(command.ETag) ? response.Headers["ETag"] : command.ETag;
			try
			{
				if (Success)
				{
					using (Stream stream = response.GetResponseStream())
					{
						calendar = new Calendar(stream);
					}
				}
			}
			finally
			{
				response.Close();
			}
		}

		public bool Success
		{
			get { return statusCode == HttpStatusCode.OK; }
		}

		public HttpStatusCode StatusCode
		{
			get { return statusCode; }
		}

		public string StatusMessage
		{
			get { return statusMessage; }
		}

		/// <summary>
		/// The calendar of the resource; null when the request failed.
		/// </summary>
		public Calendar Calendar
		{
			get { return calendar; }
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
