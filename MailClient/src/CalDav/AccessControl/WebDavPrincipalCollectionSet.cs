/*
 * Collects the text of each DAV: href element found at or below the reader's position into a
 * read-only list. The string overload wraps the XML in a reader that skips whitespace and passes
 * it to the reader overload.
 */
using System.Xml;
using System.IO;
using System.Collections.Generic;

namespace MailClient.CalDav.AccessControl
{
	internal static class WebDavPrincipalCollectionSet
	{
		public static ICollection<string> Create(string xml)
		{
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.IgnoreWhitespace = true;
			return Create(XmlReader.Create(new StringReader(xml), settings));
		}

		public static ICollection<string> Create(XmlReader reader)
		{
            List<string> results = new List<string>();
			if (reader.ReadToDescendant("href", "DAV:"))
			{
				// href
				results.Add(reader.ReadElementContentAsString());

				// ReadElementContentAsString leaves the reader on the node after the element, so a
				// directly following href is read in place; otherwise ReadToNextSibling moves on
				// to the next one.
				while ((reader.NodeType == XmlNodeType.Element && reader.LocalName == "href" && reader.NamespaceURI == "DAV:")
					|| reader.ReadToNextSibling("href", "DAV:"))
				{
					results.Add(reader.ReadElementContentAsString());
				}
			}
            return results.AsReadOnly();
		}
	}
}
