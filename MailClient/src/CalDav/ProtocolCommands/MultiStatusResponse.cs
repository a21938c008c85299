using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Xml;

namespace MailClient.CalDav.ProtocolCommands
{
	/// <summary>
	/// A 207 Multi-Status reply (RFC 4918 13): one ResponseItem per DAV:response with the
	/// properties the server found (status 200), and the ETag of each resource that has one
	/// mapped to its address. Addresses are absolute, resolved against the request's.
	/// </summary>
	internal sealed class MultiStatusResponse : XmlResponse
	{
		private const HttpStatusCode MultiStatus = (HttpStatusCode)207;

		private HttpStatusCode statusCode;
		private string statusMessage;
		private Dictionary<string, string> items = new Dictionary<string, string>();
		private List<ResponseItem> responseItems = new List<ResponseItem>();

		public MultiStatusResponse(HttpWebResponse response)
			: base(response)
		{
		}

		public override bool Success
		{
			get { return statusCode == MultiStatus; }
		}

		public override HttpStatusCode StatusCode
		{
			get { return statusCode; }
		}

		public override string StatusMessage
		{
			get { return statusMessage; }
		}

		/// <summary>
		/// ETag of each resource mapped to its absolute address.
		/// </summary>
		public Dictionary<string, string> Items
		{
			get { return items; }
		}

		/// <summary>
		/// Every DAV:response of the reply, in the server's order.
		/// </summary>
		public List<ResponseItem> ResponseItems
		{
			get { return responseItems; }
		}

		protected override bool ParseResponse(HttpWebResponse response)
		{
			statusCode = response.StatusCode;
			statusMessage = response.StatusDescription;
			try
			{
				if (statusCode != MultiStatus)
					return false;

				XmlDocument document = new XmlDocument();
				using (Stream stream = response.GetResponseStream())
				{
					document.Load(stream);
				}
				XmlNamespaceManager namespaces = new XmlNamespaceManager(document.NameTable);
				namespaces.AddNamespace("D", "DAV:");

				foreach (XmlElement responseElement in document.SelectNodes("/D:multistatus/D:response", namespaces))
				{
					XmlNode href = responseElement.SelectSingleNode("D:href", namespaces);
					if (href == null)
						continue;
					Uri uri = new Uri(response.ResponseUri, href.InnerText.Trim());

					// A response carries either one status for the resource or a status per
					// group of properties; only the properties found (200) are kept.
					HttpStatusCode status = HttpStatusCode.OK;
					XmlNode statusNode = responseElement.SelectSingleNode("D:status", namespaces);
					if (statusNode != null)
						status = ParseStatus(statusNode.InnerText);

					Dictionary<string, Property> properties = new Dictionary<string, Property>();
					foreach (XmlElement propstat in responseElement.SelectNodes("D:propstat", namespaces))
					{
						XmlNode propstatStatus = propstat.SelectSingleNode("D:status", namespaces);
						if (propstatStatus != null && ParseStatus(propstatStatus.InnerText) != HttpStatusCode.OK)
							continue;
						foreach (XmlNode prop in propstat.SelectNodes("D:prop/*", namespaces))
						{
							properties[prop.LocalName] = new Property(prop.LocalName, prop.NamespaceURI, prop.InnerText.Trim(), prop.OuterXml);
						}
					}

					Property etagProperty;
					string etag = properties.TryGetValue("getetag", out etagProperty) ? etagProperty.Value : null;
					responseItems.Add(new ResponseItem(uri, etag, status, properties));
					if (!string.IsNullOrEmpty(etag))
						items[etag] = uri.AbsoluteUri;
				}
				return true;
			}
			finally
			{
				response.Close();
			}
		}

		/// <summary>
		/// Reads the code of a status line such as "HTTP/1.1 404 Not Found".
		/// </summary>
		internal static HttpStatusCode ParseStatus(string statusLine)
		{
			string[] parts = statusLine.Trim().Split(' ');
			int code;
			if (parts.Length > 1 && int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out code))
				return (HttpStatusCode)code;
			return 0;
		}
	}
}
