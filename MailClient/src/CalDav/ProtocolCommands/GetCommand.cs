using System;
using System.Net;

namespace MailClient.CalDav.ProtocolCommands
{
	/// <summary>
	/// GET of one calendar resource; the ETag the listing gave is kept with the result.
	/// </summary>
	internal sealed class GetCommand : ICommand
	{
		private string etag;
		private Uri uri;

		public GetCommand(string etag, string uri)
		{
			this.etag = etag;
			this.uri = new Uri(uri);
		}

		public Uri Uri
		{
			get { return uri; }
		}

		public string ETag
		{
			get { return etag; }
		}

		public HttpWebResponse Execute(HttpWebRequest request)
		{
			request.Method = "GET";
			request.Accept = "text/calendar";
			return request.GetResponse() as HttpWebResponse;
		}

		public IResponse CreateResponse(HttpWebResponse response)
		{
			return new GetResponse(response, this);
		}
	}
}
