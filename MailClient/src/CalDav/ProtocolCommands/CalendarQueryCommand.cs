/*
 * Builds a CalDAV calendar-query REPORT body at construction and, when run, reads the reply as a
 * multistatus response. The request asks only for each matching resource's ETag, filtered by what
 * the query condition converts to.
 */
using System;
using System.Net;
using MailClient.Storage.Query;
using MailClient.CalDav.QueryObjects;

namespace MailClient.CalDav.ProtocolCommands
{
    internal sealed class CalendarQueryCommand : ReportCommand
    {
        public CalendarQueryCommand(Uri folderPath, QueryCondition condition)
                : base(folderPath)
        {
            // Elements are closed in reverse order of opening, so prop and filter end up as
            // siblings inside calendar-query.
            requestWriter.WriteStartElement("C", "calendar-query", "urn:ietf:params:xml:ns:caldav");

            requestWriter.WriteStartElement("D", "prop", "DAV:");
            requestWriter.WriteElementString("D", "getetag", "DAV:", "");
            requestWriter.WriteEndElement(); //prop

            requestWriter.WriteStartElement("C", "filter", "urn:ietf:params:xml:ns:caldav");
            QueryProcessor.ConvertQuery(condition, requestWriter);
            requestWriter.WriteEndElement(); //filter

            requestWriter.WriteEndElement();//calendar-query
        }

        public override IResponse CreateResponse(HttpWebResponse response)
        {
            return new MultiStatusResponse(response);
        }

         protected override void SetHeaders(HttpWebRequest httpRequest)
        {
            // Depth 1 applies the query to the folder's direct members; the single string is split
            // at the colon into header name and value.
            httpRequest.Headers.Add("Depth:1");
        }
    }
}
