using System;

namespace MailClient.CalDav.ProtocolCommands
{
	/// <summary>
	/// One WebDAV property of a multistatus response: its name and namespace, its text and the
	/// whole element as XML for properties with structured values (resourcetype, acl, ...).
	/// </summary>
	internal class Property
	{
		private string name;
		private string namespaceUri;
		private string value;
		private string xml;

		public Property(string name, string namespaceUri, string value, string xml)
		{
			this.name = name;
			this.namespaceUri = namespaceUri;
			this.value = value;
			this.xml = xml;
		}

		public string Name
		{
			get { return name; }
		}

		public string Namespace
		{
			get { return namespaceUri; }
		}

		/// <summary>
		/// The text of the property, its child elements' text joined.
		/// </summary>
		public string Value
		{
			get { return value; }
		}

		/// <summary>
		/// The property element with its children.
		/// </summary>
		public string Xml
		{
			get { return xml; }
		}
	}
}
