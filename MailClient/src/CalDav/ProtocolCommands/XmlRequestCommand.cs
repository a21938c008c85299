using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace MailClient.CalDav.ProtocolCommands
{
	/// <summary>
	/// A request whose body is an XML document. Subclasses write the document into
	/// requestWriter in their constructors; Execute sends it as text/xml with the subclass's
	/// method and headers.
	/// </summary>
	internal abstract class XmlRequestCommand : ICommand
	{
		private readonly MemoryStream requestStream = new MemoryStream();
		private byte[] requestBody;
		protected XmlWriter requestWriter;

		protected XmlRequestCommand()
		{
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Encoding = new UTF8Encoding(false);
			requestWriter = XmlWriter.Create(requestStream, settings);
			requestWriter.WriteStartDocument();
		}

		public abstract Uri Uri { get; }

		protected abstract string Method { get; }

		public abstract IResponse CreateResponse(HttpWebResponse response);

		protected virtual void SetHeaders(HttpWebRequest httpRequest)
		{
		}

		/// <summary>
		/// The request body; the document is closed the first time, so a repeated request (after
		/// a new login) sends the same bytes.
		/// </summary>
		protected byte[] RequestBody
		{
			get
			{
				if (requestBody == null)
				{
					requestWriter.WriteEndDocument();
					requestWriter.Flush();
					requestBody = requestStream.ToArray();
				}
				return requestBody;
			}
		}

		public HttpWebResponse Execute(HttpWebRequest request)
		{
			byte[] body = RequestBody;
			request.Method = Method;
			request.ContentType = "text/xml; charset=utf-8";
			SetHeaders(request);
			request.ContentLength = body.Length;
			using (Stream output = request.GetRequestStream())
			{
				output.Write(body, 0, body.Length);
			}
			return request.GetResponse() as HttpWebResponse;
		}
	}
}
