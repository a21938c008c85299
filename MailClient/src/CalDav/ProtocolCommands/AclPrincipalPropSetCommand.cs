/*
 * Builds a WebDAV REPORT body of the form acl-principal-prop-set containing prop, listing the
 * requested property names. The command targets the given path with Depth 0, and replies are
 * parsed as multistatus responses.
 */
namespace MailClient.CalDav.ProtocolCommands
{
    using System;
    using System.Collections.Generic;
    using System.Net;

    internal class AclPrincipalPropSetCommand : XmlRequestCommand
    {
        protected Uri path;

        internal AclPrincipalPropSetCommand(Uri path, IEnumerable<KeyValuePair<string, string>> requestedProperties)
        {
            this.path = path;
            requestWriter.WriteStartElement("D", "acl-principal-prop-set", "DAV:");
            requestWriter.WriteStartElement("D", "prop", "DAV:");
            foreach (KeyValuePair<string, string> property in requestedProperties)
            {
                // Each pair's value is the element's local name and its key the namespace, e.g.
                // {DAV:, displayname} writes an empty displayname element in DAV:.
                requestWriter.WriteElementString(null, property.Value, property.Key, string.Empty);
            }
            requestWriter.WriteEndElement();
            requestWriter.WriteEndElement();
        }

        public override Uri Uri
        {
            get
            {
                return path;
            }
        }

        protected override string Method
        {
            get
            {
                return "REPORT";
            }
        }

        public override IResponse CreateResponse(HttpWebResponse response)
        {
            return new MultiStatusResponse(response);
        }

        protected override void SetHeaders(HttpWebRequest httpRequest)
        {
            // Depth 0 limits the report to the resource at path itself.
            httpRequest.Headers.Add("Depth:0");
        }
    }
}
