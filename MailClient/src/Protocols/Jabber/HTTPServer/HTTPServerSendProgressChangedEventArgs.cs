using System;

namespace MailClient.Protocols.Jabber.HTTPServer
{
    /// <summary>
    /// Event data for a step of an HTTP server send: the file name, its full path, the connection
    /// it goes over, and the bytes sent so far of the total.
    /// </summary>
    public class HTTPServerSendProgressChangedEventArgs : EventArgs
    {
        public readonly string Filename;
        public readonly string FullPath;
        public readonly Connection Connection;
        public readonly long Transferred;
        public readonly long Total;

        public HTTPServerSendProgressChangedEventArgs(string filename, string fullPath, Connection connection, long transferred, long total)
        {
            this.Filename = filename;
            this.FullPath = fullPath;
            this.Connection = connection;
            this.Transferred = transferred;
            this.Total = total;
        }
    }
}
