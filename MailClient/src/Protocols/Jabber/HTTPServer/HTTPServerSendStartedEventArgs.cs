/*
 * Event data for the start of an HTTP server send: the file name, the full path and the
 * Connection, in readonly fields set once by the constructor.
 */
using System;

namespace MailClient.Protocols.Jabber.HTTPServer
{
    public class HTTPServerSendStartedEventArgs : EventArgs
    {
        public readonly string Filename;
        public readonly string FullPath;
        
        public readonly Connection Connection;

        public HTTPServerSendStartedEventArgs(string filename, string fullPath, Connection connection)
        {
            Filename = filename;
            FullPath = fullPath;
            Connection = connection;
        }
    }
}
