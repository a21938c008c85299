/*
 * Builds a CardDAV addressbook-multiget REPORT body that asks for the etag and full address data
 * of each listed resource. It is sent against the given address book folder through the
 * ReportCommand base, and replies are parsed as multistatus responses.
 */
namespace MailClient.CalDav.ProtocolCommands
{
    using System.Collections.Generic;
    using System;
    using System.Net;

    /// <summary>
    /// Get the details about specified addrsses from a particular addressbook.
    /// </summary>
    internal sealed class AddressBookMultigetCommand : ReportCommand
    {
        public AddressBookMultigetCommand(Uri folderPath, ICollection<Uri> uris)
            : base(folderPath)
        {
            requestWriter.WriteStartElement("C", "addressbook-multiget", "urn:ietf:params:xml:ns:carddav");
            requestWriter.WriteStartElement("D", "prop", "DAV:");

            requestWriter.WriteElementString("D", "getetag", "DAV:", string.Empty);
            // address-data wraps allprop, requesting every vCard property rather than a chosen
            // subset.
            requestWriter.WriteStartElement("C", "address-data","urn:ietf:params:xml:ns:carddav");
            requestWriter.WriteElementString("C", "allprop", "urn:ietf:params:xml:ns:carddav", string.Empty);
            requestWriter.WriteEndElement();
            requestWriter.WriteEndElement();

            // Each resource becomes one DAV:href holding its OriginalString, so the uri text goes
            // out as given; an empty collection sends no href.
            foreach (Uri uri in uris)
                requestWriter.WriteElementString("D", "href", "DAV:", uri.OriginalString);
            requestWriter.WriteEndElement();
        }

        public override IResponse CreateResponse(HttpWebResponse response)
        {
            return new MultiStatusResponse(response);
        }
    }
}
