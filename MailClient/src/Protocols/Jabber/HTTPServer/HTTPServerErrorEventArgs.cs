/*
 * Event data for an HTTP server error: the file name, the full path, the Connection and the
 * Exception, all in readonly fields set once by the constructor.
 */
using System;

namespace MailClient.Protocols.Jabber.HTTPServer
{
    public class HTTPServerErrorEventArgs : EventArgs
    {
        public readonly string Filename;
        public readonly string FullPath;

        public readonly Connection Connection;

        public readonly Exception Exception;

        public HTTPServerErrorEventArgs(string filename, string fullPath, Connection connection, Exception ex)
        {
            Filename = filename;
            FullPath = fullPath;
            Connection = connection;
            Exception = ex;
        }
    }
}
