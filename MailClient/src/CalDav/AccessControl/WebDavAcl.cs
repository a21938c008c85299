/*
 * Converts between WebDAV access control XML in the DAV: namespace and AccessControlList objects.
 * Parsing starts at Create, which finds each DAV:ace in turn and hands a subtree reader to
 * ReadAce. ReadAce reads the principal, the grant or deny privileges, and the protected and
 * inherited markers in that fixed order, using ReadPrincipalReference for the principal. Privilege
 * names are resolved through the supplied PrivilegeMap, and href principals through the supplied
 * dictionary keyed by unique id. Write goes the other way, emitting a DAV:acl element through
 * WriteAce, WritePrincipalReference and WritePrivileges.
 */
namespace MailClient.CalDav.AccessControl
{
    using System;
    using System.IO;
    using System.Xml;
    using System.Collections.Generic;
    using MailClient.AccessControl;

    static class WebDavAcl
    {
        /// <summary>
        /// Wraps the string in a reader that ignores whitespace, so the IsStartElement checks in
        /// ReadAce land on elements rather than on whitespace nodes between them.
        /// </summary>
        public static AccessControlList Create(string xml, PrivilegeMap map, IDictionary<string, Principal> principals)
        {
            XmlReaderSettings xmlSettings = new XmlReaderSettings();
            xmlSettings.IgnoreWhitespace = true;
            return Create(XmlReader.Create(new StringReader(xml), xmlSettings), map, principals);
        }

        /// <summary>
        /// Collects every DAV:ace found below the reader's current position; if there is none, an
        /// empty list is wrapped rather than null.
        /// </summary>
        public static AccessControlList Create(XmlReader reader, PrivilegeMap map, IDictionary<string, Principal> principals)
        {
            List<AccessControlEntry> aces = new List<AccessControlEntry>();
            if (reader.ReadToDescendant("ace", "DAV:"))
            {
                // Found the first Ace, now read it using a subreader with a copy of the current parser state.
                aces.Add(ReadAce(reader.ReadSubtree(), map, principals));
                // ReadToNextSibling moves to the next DAV:ace at the same depth and passes over
                // sibling elements with other names.
                while (reader.ReadToNextSibling("ace", "DAV:"))
                {
                    aces.Add(ReadAce(reader.ReadSubtree(), map, principals));
                }
            }
            return new AccessControlList(aces);
        }

        /// <summary>
        /// Reads one ace in document order: principal, then grant or deny, then optional protected,
        /// then optional inherited; elements in another order are not recognised. Because the
        /// access type comes only from isGrant, an ace with neither grant nor deny is returned as a
        /// Deny entry with no privileges.
        /// </summary>
        private static AccessControlEntry ReadAce(XmlReader reader, PrivilegeMap map, IDictionary<string, Principal> principals)
        {
            PrincipalReference principal;
            List<Privilege> privileges = new List<Privilege>();
            Privilege privilege;
            bool isGrant;
            bool isProtected = false;
            string inheritedFrom = null;

            // Consumes the ace start tag so the reader rests on its first child, the principal or
            // its invert wrapper.
            reader.ReadStartElement("ace", "DAV:");

            // Parse the principal
            principal = ReadPrincipalReference(reader.ReadSubtree(), principals);

            // Moves the outer reader past the whole principal or invert element that the subtree
            // reader parsed, so the next check sees grant or deny.
            reader.Skip();

            isGrant = reader.IsStartElement("grant", "DAV:");
            if (isGrant || reader.IsStartElement("deny", "DAV:"))
            {
                // ReadToDescendant lands on the first privilege; a grant or deny with no privilege
                // children leaves the list empty.
                if (reader.ReadToDescendant("privilege", "DAV:"))
                {
                    do
                    {
                        // Each DAV:privilege holds one empty element naming the privilege, e.g.
                        // <D:privilege><D:read/></D:privilege>; after this call the reader is on
                        // that inner element.
                        reader.ReadStartElement(); // privilege
                        // Names the map does not know are dropped without error, so the entry
                        // keeps only the recognised privileges.
                        while (reader.IsEmptyElement)
                        {
                            if (map.TryGetPrivilegeByName(reader.NamespaceURI, reader.LocalName, out privilege))
                            {
                                privileges.Add(privilege);
                            }
                            reader.Skip(); // move to </DAV:privilege>
                        }
                        // Consumes </DAV:privilege>; the do-while then repeats while the next
                        // sibling is another privilege.
                        reader.ReadEndElement();
                    }
                    while (reader.IsStartElement("privilege", "DAV:"));
                }
                // Leaves the reader on protected, inherited or the ace end tag.
                reader.ReadEndElement(); // grant / deny
            }

            // Only the presence of DAV:protected matters; its content is skipped.
            if (reader.IsStartElement("protected", "DAV:"))
            {
                isProtected = true;
                reader.Skip();
            }

            // The href inside DAV:inherited is kept as a raw string; a non-empty value later makes
            // Write leave this entry out.
            if (reader.IsStartElement("inherited", "DAV:"))
            {
                reader.ReadStartElement(); // inherited
                if (reader.IsStartElement("href", "DAV:"))
                {
                    // Get url from href element. We will store the principal of that url in the InheritedFrom property.
                    inheritedFrom = reader.ReadElementContentAsString();
                }
                reader.ReadEndElement(); // inherited
            }

            // ReadEndElement throws an XmlException if any unexpected child is still ahead of
            // </DAV:ace>.
            reader.ReadEndElement(); // ace

            AccessControlType accessType = isGrant ? AccessControlType.Grant : AccessControlType.Deny;
            return new AccessControlEntry(principal, accessType, privileges, isProtected, inheritedFrom);
        }

        /// <summary>
        /// Reads DAV:principal, optionally wrapped in DAV:invert, into a PrincipalReference
        /// carrying the inversion flag. A DAV:property holding neither owner nor group yields null.
        /// </summary>
        private static PrincipalReference ReadPrincipalReference(XmlReader reader, IDictionary<string, Principal> principals)
        {
            PrincipalReference result = null;
            bool isInverted = false;

            //
            // Expecting exactly one DAV:principal element, optionally wrapped in DAV:invert.
            //

            if (reader.IsStartElement("invert", "DAV:"))
            {
                reader.ReadStartElement(); // invert
                isInverted = true;
            }

            // After this call the reader is on the principal's single child, whose LocalName alone
            // selects the case below; its namespace is not checked.
            reader.ReadStartElement(); // principal
            switch (reader.LocalName)
            {
                case "href":
                    // ReadElementContentAsString reads the href text and moves past </href>, so
                    // this case needs no Skip.
                    string uniqueId = reader.ReadElementContentAsString();
                    Principal owner;
                    // An href missing from principals gets a new Principal built with the href for
                    // both constructor arguments.
                    if (!principals.TryGetValue(uniqueId, out owner))
                    {
                        // Seems that the server won't give us the display name of this principal.
                        // We will have to get it ourselves, but in the meantime we use the uri as principal name
                        owner = new Principal(uniqueId, uniqueId);
                    }

                    result = new PrincipalReference(owner, isInverted);
                    break;
                case "authenticated":
                    result = new PrincipalReference(PrincipalReferenceType.Authenticated, isInverted);
                    reader.Skip();
                    break;
                case "unauthenticated":
                    result = new PrincipalReference(PrincipalReferenceType.Unauthenticated, isInverted);
                    reader.Skip();
                    break;
                case "all":
                    result = new PrincipalReference(PrincipalReferenceType.All, isInverted);
                    reader.Skip(); // Move to </DAV:principal>
                    break;
                case "self":
                    result = new PrincipalReference(PrincipalReferenceType.Self, isInverted);
                    reader.Skip(); // Move to </DAV:principal>
                    break;
                case "property":
                    // Steps into DAV:property to see which property names the principal; Skip then
                    // passes that child and ReadEndElement closes property.
                    reader.ReadStartElement(); // property
                    if (reader.IsStartElement("owner", "DAV:"))
                    {
                        result = new PrincipalReference(PrincipalReferenceType.Owner, isInverted);
                    }
                    else if (reader.IsStartElement("group", "DAV:"))
                    {
                        result = new PrincipalReference(PrincipalReferenceType.Group, isInverted);
                    }
                    reader.Skip();
                    reader.ReadEndElement(); // </DAV:property>
                    break;
            }
            reader.ReadEndElement(); // </DAV:principal>

            // The invert wrapper is closed only when it was opened, matching the check at the
            // start.
            if (isInverted)
            {
                reader.ReadEndElement(); // </DAV:invert>
            }
            return result;
        }

        /// <summary>
        /// Writes one DAV:acl element with the D prefix, adding an ace only for entries whose
        /// InheritedFrom is null or empty; an empty list gives an empty acl element.
        /// </summary>
        public static void Write(XmlWriter writer, AccessControlList acl)
        {
            writer.WriteStartElement("D", "acl", "DAV:");
            foreach (AccessControlEntry ace in acl)
            {
                if (string.IsNullOrEmpty(ace.InheritedFrom))
                {
                    // don't send inherited elements
                    WriteAce(writer, ace);
                }
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the principal, then grant or deny holding the privileges; any type other than
        /// Grant is written as deny, and the protected flag is not written.
        /// </summary>
        private static void WriteAce(XmlWriter writer, AccessControlEntry ace)
        {
            writer.WriteStartElement("ace", "DAV:");

            WritePrincipalReference(writer, ace.Principal);

            if (ace.Type == AccessControlType.Grant)
                writer.WriteStartElement("grant", "DAV:");
            else
                writer.WriteStartElement("deny", "DAV:");

            WritePrivileges(writer, ace.Privileges);

            // Closes grant or deny.
            writer.WriteEndElement();

            writer.WriteEndElement(); // ace
        }

        /// <summary>
        /// Mirrors ReadPrincipalReference: Owner and Group go inside DAV:property, Uri becomes an
        /// href holding the referenced principal's UniqueId, and the rest become empty named
        /// elements, all optionally inside invert.
        /// </summary>
        private static void WritePrincipalReference(XmlWriter writer, PrincipalReference principal)
        {
            if (principal.IsInverted)
            {
                writer.WriteStartElement("invert", "DAV:");
            }

            writer.WriteStartElement("principal", "DAV:");

            switch (principal.Type)
            {
                case PrincipalReferenceType.All:
                    writer.WriteElementString("all", "DAV:", string.Empty);
                    break;
                case PrincipalReferenceType.Authenticated:
                    writer.WriteElementString("authenticated", "DAV:", string.Empty);
                    break;
                case PrincipalReferenceType.Unauthenticated:
                    writer.WriteElementString("unauthenticated", "DAV:", string.Empty);
                    break;
                case PrincipalReferenceType.Self:
                    writer.WriteElementString("self", "DAV:", string.Empty);
                    break;
                case PrincipalReferenceType.Owner:
                    writer.WriteStartElement("property", "DAV:");
                    writer.WriteElementString("owner", "DAV:", string.Empty);
                    writer.WriteEndElement();
                    break;
                case PrincipalReferenceType.Group:
                    writer.WriteStartElement("property", "DAV:");
                    writer.WriteElementString("group", "DAV:", string.Empty);
                    writer.WriteEndElement();
                    break;
                case PrincipalReferenceType.Uri:
                    writer.WriteElementString("href", "DAV:", principal.ReferencedPrincipal.UniqueId);
                    break;
            }

            writer.WriteEndElement(); // </DAV:principal>

            if (principal.IsInverted)
            {
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Gives each privilege its own DAV:privilege holding an empty element named by the
        /// privilege's name and namespace, e.g. read in DAV: becomes
        /// &lt;privilege&gt;&lt;read/&gt;&lt;/privilege&gt;.
        /// </summary>
        private static void WritePrivileges(XmlWriter writer, PrivilegeSet privileges)
        {
            foreach (Privilege privilege in privileges)
            {
                writer.WriteStartElement("privilege", "DAV:");
                writer.WriteElementString(privilege.Name, privilege.NamespaceUri, string.Empty);
                writer.WriteEndElement();
            }
        }
    }
}
