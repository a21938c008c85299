/*
 * Parses a WebDAV supported-privilege-set XML document into a PrivilegeMap. The string overload
 * wraps the text in a reader that ignores whitespace and passes it to the reader overload. That
 * overload collects each top-level DAV: supported-privilege element. Each element is read through
 * its own subtree reader by a recursive method, which builds a Privilege from the element's name,
 * abstract flag, description and nested privileges.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Xml;
using System.IO;
using MailClient.CalDav;

namespace MailClient.CalDav.AccessControl
{
	internal static class WebDavPrivilegeMap
	{
		public static MailClient.AccessControl.PrivilegeMap Create(string xml)
		{
			var settings = new XmlReaderSettings();
			settings.IgnoreWhitespace = true;
			XmlReader reader = XmlReader.Create(new StringReader(xml), settings);
			return Create(reader);
		}

		public static MailClient.AccessControl.PrivilegeMap Create(XmlReader reader)
		{
			return new MailClient.AccessControl.PrivilegeMap(ReadSupportedPrivileges(reader));
		}

		private static IEnumerable<MailClient.AccessControl.Privilege> ReadSupportedPrivileges(XmlReader reader)
		{
			var supportedPrivileges = new List<MailClient.AccessControl.Privilege>();

			// If no supported-privilege element is found, the map is built from an empty list.
			// Each sibling is handed over as a subtree, so the recursive read cannot run past its
			// own element.
			if (reader.ReadToDescendant("supported-privilege", "DAV:"))
			{
				supportedPrivileges.Add(ReadSupportedPrivilege(reader.ReadSubtree()));

				while (reader.ReadToNextSibling("supported-privilege", "DAV:"))
				{
					supportedPrivileges.Add(ReadSupportedPrivilege(reader.ReadSubtree()));
				}
			}

			return supportedPrivileges;
		}

		/// <summary>
		/// Children are read in a fixed order: privilege, then optional abstract, then optional
		/// description, then nested supported-privilege elements. A child out of that order is not
		/// picked up.
		/// </summary>
		private static MailClient.AccessControl.Privilege ReadSupportedPrivilege(XmlReader reader)
		{
			string namespaceName, elementName, descriptionText, descriptionLanguage;
			bool isAbstract = false;

			reader.ReadToDescendant("privilege", "DAV:");
			// ReadStartElement consumes the privilege tag and leaves the reader on its single
			// child. For <D:privilege><D:read/></D:privilege> this gives the name "read" and the
			// namespace "DAV:". Skip and ReadEndElement then move past the child and the closing
			// tag.
			reader.ReadStartElement();
			elementName = reader.LocalName;
			namespaceName = reader.NamespaceURI;
			reader.Skip();
			reader.ReadEndElement();

			if (reader.IsStartElement("abstract", "DAV:"))
			{
				isAbstract = true;
				reader.Skip();
			}

			if (reader.IsStartElement("description", "DAV:"))
			{
				descriptionLanguage = reader.XmlLang;
				descriptionText = reader.ReadElementContentAsString().Trim();
			}
			else
			{
				// Without a description, the language defaults to "en" and the text falls back to
				// the element name, for example "read".
				descriptionLanguage = "en";
				descriptionText = elementName;
			}

			// Nested privileges are parsed recursively. Only then is the constructor that takes
			// children used; a leaf privilege uses the shorter constructor.
			if (reader.IsStartElement("supported-privilege", "DAV:"))
			{
				var supportedPrivileges = new List<MailClient.AccessControl.Privilege>();

				supportedPrivileges.Add(ReadSupportedPrivilege(reader.ReadSubtree()));

				while (reader.ReadToNextSibling("supported-privilege", "DAV:"))
				{
					supportedPrivileges.Add(ReadSupportedPrivilege(reader.ReadSubtree()));
				}

				return new MailClient.AccessControl.Privilege(namespaceName, elementName, new MailClient.AccessControl.PrivilegeDescription(descriptionLanguage, descriptionText), isAbstract, supportedPrivileges);
			}
			else
			{
				return new MailClient.AccessControl.Privilege(namespaceName, elementName, new MailClient.AccessControl.PrivilegeDescription(descriptionLanguage, descriptionText), isAbstract);
			}
		}
	}
}
