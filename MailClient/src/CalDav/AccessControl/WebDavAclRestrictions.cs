using System;
using System.IO;
using System.Xml;
using MailClient.AccessControl;

namespace MailClient.CalDav.AccessControl
{
    /// <summary>
    /// Provides methods for working with a WebDAV access control restrictions resource.
    /// </summary>
    internal static class WebDavAclRestrictions
    {
        #region Methods

        /// <summary>
        /// Creates a new instance of <c>Restrictions</c> from an XML string.
        /// </summary>
        /// <param name="xml">Xml document specifying the restriction information.</param>
        /// <returns>A <c>Restrictions</c> with the information from the input xml.</returns>
        public static Restrictions Create(String xml)
        {
            var settings = new XmlReaderSettings();
            settings.IgnoreWhitespace = true;

            // Whitespace is ignored so indentation between the flag elements does not stop
            // IsStartElement from matching them.
            return Create(XmlReader.Create(new StringReader(xml), settings));
        }

        /// <summary>
        /// Creates a new instance of <see cref="Restrictions"/> using an <see cref="XmlReader"/>.
        /// </summary>
        /// <param name="reader">Reader for an xml document specifying the restrictions.</param>
        /// <returns>A <c>Restrictions</c> with the information from the input reader.</returns>
        public static Restrictions Create(XmlReader reader)
        {
            var grantOnly = false;
            var noInvert = false;
            var denyBeforeGrant = false;

            // The root must be DAV:acl-restrictions; any other root makes ReadStartElement throw
            // an XmlException.
            reader.ReadStartElement("acl-restrictions", "DAV:");

            // The three flags are checked in this fixed order only; an element out of order is not
            // matched and its flag stays false.
            if (reader.IsStartElement("grant-only", "DAV:"))
            {
                grantOnly = true;
                reader.Skip();
            }

            if (reader.IsStartElement("no-invert", "DAV:"))
            {
                noInvert = true;
                reader.Skip();
            }

            if (reader.IsStartElement("deny-before-grant", "DAV:"))
            {
                denyBeforeGrant = true;
                reader.Skip();
            }

            // Other elements after the flags, such as required-principal, are passed over.
            while (reader.IsStartElement())
                reader.Skip();

            // Self-closing or empty content can leave the reader at end of input, where
            // ReadEndElement would throw.
            if (!reader.EOF)
                reader.ReadEndElement();

            var restrictions = new Restrictions(grantOnly, noInvert, denyBeforeGrant);
            
            return restrictions;
        }

        #endregion
    }
}
