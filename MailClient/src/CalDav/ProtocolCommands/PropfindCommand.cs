/*
 * Builds a WebDAV PROPFIND request. The constructor writes the XML body listing the requested
 * properties into the inherited request writer. The overrides supply the target URI, the method
 * name, a Depth header and a multistatus wrapper for the reply.
 */
using System;
using System.Net;
using System.Globalization;
using System.Collections.Generic;

using MailClient.Protocols;

namespace MailClient.CalDav.ProtocolCommands
{
    internal class PropfindCommand : XmlRequestCommand
    {
        protected Uri path;
        protected int depth;

        /// <summary>
        /// Each pair's Key is used as the element namespace and its Value as the local name. Every
        /// property becomes an empty element inside D:prop.
        /// </summary>
        internal PropfindCommand(Uri path, int depth, IEnumerable<KeyValuePair<string, string>> requestedProperties)
        {
            this.path = path;
            this.depth = depth;

            requestWriter.WriteStartElement("D", "propfind", "DAV:");
            requestWriter.WriteStartElement("D", "prop", "DAV:");

            foreach (KeyValuePair<string, string> property in requestedProperties)
                requestWriter.WriteElementString(null, property.Value, property.Key, "");

            requestWriter.WriteEndElement();
            requestWriter.WriteEndElement();
        }

        public override Uri Uri
        {
            get { return path; }
        }

        protected override string Method
        {
            get { return "PROPFIND"; }
        }

        public override IResponse CreateResponse(HttpWebResponse response)
        {
            return new MultiStatusResponse(response);
        }

        protected override void SetHeaders(HttpWebRequest httpRequest)
        {
            // int.MaxValue stands for unlimited depth and is sent as "infinity". Any other value
            // is sent as its invariant-culture number, so a depth of 1 gives "Depth:1".
            if (depth == int.MaxValue)
            {
                httpRequest.Headers.Add("Depth: infinity");
            }
            else
            {
                httpRequest.Headers.Add("Depth:" + depth.ToString(CultureInfo.InvariantCulture));
            }
        }
    }
}
