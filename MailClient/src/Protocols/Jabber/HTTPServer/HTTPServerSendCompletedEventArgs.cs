/*
 * Event data for a completed HTTP server send, carrying the file name, its full path and the
 * connection, all fixed at construction.
 */
using System;

namespace MailClient.Protocols.Jabber.HTTPServer
{
    public class HTTPServerSendCompletedEventArgs : EventArgs
    {
        public readonly string Filename;
        public readonly string FullPath;
        public readonly Connection Connection;

        public HTTPServerSendCompletedEventArgs(string filename, string fullPath, Connection connection)
        {
            this.Filename = filename;
            this.FullPath = fullPath;
            this.Connection = connection;
        }
    }
}
