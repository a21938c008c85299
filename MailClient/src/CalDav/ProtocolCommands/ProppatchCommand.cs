using System;
using System.Collections.Generic;
using System.Net;

namespace MailClient.CalDav.ProtocolCommands
{
	/// <summary>
	/// Encapsulates property to set or remove by PROPPATCH command
	/// </summary>
	public class ProppatchItem
	{
		#region Fields
		private string propertyName;
		private string propertyNamespace;
		private string newValue;
		#endregion
		
		#region Properties
		public string PropertyName
		{
			get { return this.propertyName; }
			set { this.propertyName = value; }
		}
		public string PropertyNamespace
		{
			get { return this.propertyNamespace; }
			set { this.propertyNamespace = value; }
		}
		public string NewValue
		{
			get { return this.newValue; }
			set { this.newValue = value; }
		}
		#endregion
		
		#region Constructors
		/// <summary>
		/// Creates new PROPPATCH command item
		/// </summary>
		public ProppatchItem(string propertyName, string propertyNamespace, string newValue)
		{
			this.propertyName = propertyName;
			this.propertyNamespace = propertyNamespace;
			this.newValue = newValue;
		}
		#endregion
	}
	
	/// <summary>
	/// Implements PROPPATCH http://tools.ietf.org/html/rfc4918#section-9.2 command which can be used to change properties
	/// </summary>
	internal class ProppatchCommand : XmlRequestCommand
	{
		#region Fields
		/// <summary>
		/// Target calendar or address book URL. ProppatchItem names a property by local name and
		/// namespace, and its NewValue is used only for set.
		/// </summary>
		protected Uri path;
		#endregion
		
		#region Constructors
		/// <summary>
		/// Constructs new command with the given properties
		/// </summary>
		/// <param name="path">url of calendar or addressbook to update</param>
		/// <param name="setItems">list of items to be set by PROPPATCH, may be null</param>
		/// <param name="removeItems">lsit of items to be removed by PROPPATCH, may be null</param>
		internal ProppatchCommand(Uri path, IEnumerable<ProppatchItem> setItems, IEnumerable<ProppatchItem> removeItems)
		{
			this.path = path;
			
			requestWriter.WriteStartElement("D", "propertyupdate", "DAV:");
			
			if( setItems != null )
			{
				foreach(ProppatchItem i in setItems)
				{
					requestWriter.WriteStartElement("D", "set", "DAV:");
					requestWriter.WriteStartElement("D", "prop", "DAV:");
					// A null prefix lets the writer reuse or declare a prefix for the property's
					// namespace.
					requestWriter.WriteElementString(null, i.PropertyName, i.PropertyNamespace, i.NewValue);
					requestWriter.WriteEndElement(); // D:prop
					requestWriter.WriteEndElement(); // D:set
				}
			}
			
			if( removeItems != null )
			{
				foreach(ProppatchItem i in removeItems)
				{
					requestWriter.WriteStartElement("D", "remove", "DAV:");
					requestWriter.WriteStartElement("D", "prop", "DAV:");
					// Removal writes the property with empty content, and NewValue is ignored.
					requestWriter.WriteElementString(null, i.PropertyName, i.PropertyNamespace, "");
					requestWriter.WriteEndElement(); // D:prop
					requestWriter.WriteEndElement(); // D:remove
				}
			}
			
			// Closes D:propertyupdate.
			requestWriter.WriteEndElement();
		}
		#endregion
		
		#region RequestCommand
		public override Uri Uri
		{
			get { return this.path; }
		}
		
		protected override string Method
		{
			get { return "PROPPATCH"; }
		}
		
		public override IResponse CreateResponse(HttpWebResponse response)
		{
			// The server answers with a multistatus body reporting the result for each property.
			return new MultiStatusResponse(response);
		}
		#endregion
	}
}
