/*
 * Builds a CardDAV addressbook-query REPORT that asks for the ETags of a collection's members,
 * sends it with Depth 1, and parses the reply as a multistatus response.
 */
using System;
using System.Net;

namespace MailClient.CalDav.ProtocolCommands
{
    internal sealed class AddressBookQueryCommand : ReportCommand
    {
        public AddressBookQueryCommand(Uri folderPath) : base(folderPath)
        {
            // The body is written in the constructor through the base class's requestWriter. The
            // two WriteEndElement calls close prop and then the query root.
            requestWriter.WriteStartElement("C", "addressbook-query", "urn:ietf:params:xml:ns:carddav");

            requestWriter.WriteStartElement("D", "prop", "DAV:");
            requestWriter.WriteElementString("D", "getetag", "DAV:", "");
            requestWriter.WriteEndElement();

            // Written as an empty element, so it carries no filter conditions.
            requestWriter.WriteElementString("C", "filter", "urn:ietf:params:xml:ns:carddav", "");

            requestWriter.WriteEndElement();
        }

        public override IResponse CreateResponse(HttpWebResponse response)
        {
            return new MultiStatusResponse(response);
        }

        protected override void SetHeaders(HttpWebRequest httpRequest)
        {
            // Under WebDAV, Depth 1 limits the report to the collection and its direct members.
            httpRequest.Headers.Add("Depth", "1");
        }
    }
}
