/*
 * Event data for a canceled HTTP-server file send, carrying the file name, full path and
 * connection.
 */
using System;

namespace MailClient.Protocols.Jabber.HTTPServer
{
    public class HTTPServerSendCanceledEventArgs : EventArgs
    {
        /// <summary>
        /// These are public readonly fields, assigned once in the constructor and never
        /// null-checked.
        /// </summary>
        public readonly Connection Connection;
        public readonly String Filename;
        public readonly String FullPath;

        public HTTPServerSendCanceledEventArgs(String filename, String fullPath, Connection connection)
        {
            this.Filename = filename;
            this.FullPath = fullPath;
            this.Connection = connection;
        }
    }
}
