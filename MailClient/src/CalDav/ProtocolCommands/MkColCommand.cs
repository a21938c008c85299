/*
 * Builds the XML body of a WebDAV MKCOL request that creates a collection at a given URI. The body
 * carries a display name, resource types and, optionally, a list of CalDAV calendar components.
 * The command reports MKCOL as its method and wraps the server reply in a MkCalendarResponse.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace MailClient.CalDav.ProtocolCommands
{
	internal class MkColCommand : XmlRequestCommand
	{
		private Uri uri;

		internal MkColCommand(Uri path, string name, Dictionary<string, string> resourceTypes, ICollection<string> supportedCalendarComponents)
		{
			this.uri = path;

			// The nesting is mkcol, then set, then prop. The three closing calls at the end of the
			// constructor close them in reverse order.
			requestWriter.WriteStartElement("mkcol", "DAV:");
			requestWriter.WriteStartElement("set"); //WebDav
			requestWriter.WriteStartElement("prop"); //WebDav
			
			requestWriter.WriteStartElement("displayname"); //WebDav
			requestWriter.WriteString(name);
			requestWriter.WriteEndElement();

			requestWriter.WriteStartElement("resourcetype"); //WebDav
			requestWriter.WriteElementString("collection", null);
			foreach(KeyValuePair<string, string> rt in resourceTypes)
			{
				// Each key is a namespace URI and each value an element name. An entry mapping the
				// CalDAV namespace to calendar writes an empty calendar element in that namespace,
				// and the dictionary allows only one entry per namespace.
				requestWriter.WriteElementString(rt.Value, rt.Key, null);		
			}
			requestWriter.WriteEndElement();


			// The component set is left out when the list is empty, and a null list throws here
			// when Count is read.
			if(supportedCalendarComponents.Count > 0)
			{
				requestWriter.WriteStartElement("C", "supported-calendar-component-set", "urn:ietf:params:xml:ns:caldav");

				foreach(string scc in supportedCalendarComponents)
				{
					requestWriter.WriteStartElement("C", "comp", "urn:ietf:params:xml:ns:caldav");
					requestWriter.WriteAttributeString("name", scc);
					requestWriter.WriteEndElement();
				}

				requestWriter.WriteEndElement();
			}

			requestWriter.WriteEndElement();
			requestWriter.WriteEndElement();
			requestWriter.WriteEndElement();
		}

		public override Uri Uri
		{
			get
			{
				return uri;
			}
		}

		protected override string Method
		{
			get
			{
				return "MKCOL";
			}
		}

		public override IResponse CreateResponse(HttpWebResponse response)
		{
			return new MkCalendarResponse(response);
		}

	}
}
