/*
 * Lists a folder over WebDAV by sending a PROPFIND that asks only for getetag, and reads the reply
 * as a multistatus response. The body is encoded to UTF-8 bytes once per instance and written in
 * Execute before the response is fetched.
 */
using System;
using System.Net;
using System.Text;

namespace MailClient.CalDav.ProtocolCommands
{
    internal sealed class ListCommand : ICommand
    {
        private Uri folderPath;
        private readonly byte[] listRequest = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
                                                "<propfind xmlns=\"DAV:\"><prop><getetag/></prop></propfind>");
        public ListCommand(Uri folderPath)
        {
            this.folderPath = folderPath;
        }

        public Uri Uri
        {
            get { return folderPath; }
        }

        public HttpWebResponse Execute(HttpWebRequest request)
        {
            request.Method = "PROPFIND";
            request.ContentType = "text/xml; charset=utf-8";
            request.Accept = "text/xml";
            // Uses the encoded byte count, not the string length, so the header matches exactly
            // what is written.
            request.ContentLength = listRequest.Length;
            var output = request.GetRequestStream();
            output.Write(listRequest, 0, listRequest.Length);
            // The request stream is closed before GetResponse so the body is complete when the
            // request goes out.
            output.Close();
            var httpResponse = request.GetResponse() as HttpWebResponse;
            return httpResponse;
        }

        public IResponse CreateResponse(HttpWebResponse response)
        {
            return new MultiStatusResponse(response);
        }
    }
}
