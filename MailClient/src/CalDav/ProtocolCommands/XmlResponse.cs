using System;
using System.Net;

namespace MailClient.CalDav.ProtocolCommands
{
	/// <summary>
	/// A response whose body is an XML document. The constructor hands the HTTP response to
	/// ParseResponse, which reads what the subclass keeps and tells whether there was a body to
	/// read.
	/// </summary>
	internal abstract class XmlResponse : IResponse
	{
		protected XmlResponse(HttpWebResponse response)
		{
			ParseResponse(response);
		}

		public abstract bool Success { get; }

		public abstract HttpStatusCode StatusCode { get; }

		public abstract string StatusMessage { get; }

		protected abstract bool ParseResponse(HttpWebResponse response);

		public virtual void Dispose()
		{
		}
	}
}
