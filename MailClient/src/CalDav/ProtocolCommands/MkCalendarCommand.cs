/*
 * Builds the XML body of a CalDAV MKCALENDAR request that creates a calendar collection at the
 * given URI, setting its display name and, optionally, the component types it may hold. The whole
 * body is written in the constructor through the inherited requestWriter, so it is complete before
 * the request is sent; Uri, Method and CreateResponse tell the base class where and how to send it
 * and how to wrap the reply.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace MailClient.CalDav.ProtocolCommands
{
	/// <summary>
	/// MKCALENDAR command as defined in http://tools.ietf.org/html/rfc4791#section-5.3.1
	/// </summary>
	internal class MkCalendarCommand : XmlRequestCommand
	{
		#region Fields
		private Uri uri;
		#endregion
		
		#region Constructors
		internal MkCalendarCommand(Uri path, string name, ICollection<string> supportedCalendarComponents)
		{
			this.uri = path;
			
			requestWriter.WriteStartElement("C", "mkcalendar", "urn:ietf:params:xml:ns:caldav");
			requestWriter.WriteStartElement("set", "DAV:");
			requestWriter.WriteStartElement("prop", "DAV:");
			
			requestWriter.WriteStartElement("displayname", "DAV:");
			requestWriter.WriteString(name);
			requestWriter.WriteEndElement(); // displayname
			
			// With an empty collection the supported-calendar-component-set element is left out
			// entirely, so no restriction on component types is requested.
			if( supportedCalendarComponents.Count > 0 )
			{
				requestWriter.WriteStartElement("C", "supported-calendar-component-set", "urn:ietf:params:xml:ns:caldav");
				
				foreach(string comp in supportedCalendarComponents)
				{
					requestWriter.WriteStartElement("C", "comp", "urn:ietf:params:xml:ns:caldav");
					// Each entry becomes one comp element whose name attribute carries the string
					// exactly as given, for example "VEVENT" or "VTODO".
					requestWriter.WriteAttributeString("name", comp);
					requestWriter.WriteEndElement(); // comp
				}
				
				requestWriter.WriteEndElement(); // supported-calendar-component-set
			}
			
			requestWriter.WriteEndElement(); // prop
			requestWriter.WriteEndElement(); // set
			requestWriter.WriteEndElement(); // mkcalendar
		}
		#endregion
		
		#region RequestCommand
		public override Uri Uri
		{
			get { return this.uri; }
		}
		
		protected override string Method
		{
			get { return "MKCALENDAR"; }
		}
		
		public override IResponse CreateResponse(HttpWebResponse response)
		{
			return new MkCalendarResponse(response);
		}
		#endregion
	}
}
