using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.IO;

namespace MailClient.Protocols.Jabber.HTTPServer
{
    /// <summary>
    /// Basic HTTP server class, allowing to serve static files. On the caller side,
    /// you will register files using the AddFileMapping() method.
    /// </summary>
    public class HTTPServer
    {
        /// <summary>
        /// dictionaryLocker guards filesToPaths and connectionsLocker guards clientConnections.
        /// CancelSending takes connectionsLocker before dictionaryLocker, so keep that order
        /// wherever both are held.
        /// </summary>
        private object dictionaryLocker;
		private object connectionsLocker;

        public event EventHandler<HTTPServerErrorEventArgs> OnError;
        public event EventHandler<HTTPServerSendProgressChangedEventArgs> OnSendProgressChanged;
        public event EventHandler<HTTPServerSendCompletedEventArgs> OnSendCompleted;
        public event EventHandler<HTTPServerSendCanceledEventArgs> OnSendCanceled;
        public event EventHandler<HTTPServerSendStartedEventArgs> OnSendStarted;

		private Socket mainSocket;
        private int port;
        private IPAddress localAddress = IPAddress.Any;
        /// <summary>
        /// Keys are stored lowercased, so every lookup must lowercase the name first.
        /// </summary>
        internal Dictionary<string, string> filesToPaths;
        private List<Connection> clientConnections;
        private bool listening;

        /// <summary>
        /// The address to listen on: every local IPv4 interface unless set.
        /// </summary>
        public IPAddress LocalAddress
        {
            get { return localAddress; }
            set { localAddress = value; }
        }

        public bool Listening
        {
            get
            {
                return listening;
            }
        }

        public HTTPServer(int port)
        {
            this.port = port;
            this.dictionaryLocker = new object();
			this.connectionsLocker = new object();
            this.clientConnections = new List<Connection>();
            this.filesToPaths = new Dictionary<string, string>();
        }

        /// <summary>
        /// Starts listening on the port passed to the constructor.
        /// </summary>
        public void Listen()
        {
            try
            {
                this.mainSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream,
                    ProtocolType.Tcp);
				IPEndPoint localEP = new IPEndPoint(this.localAddress, port);

				this.mainSocket.Bind(localEP);
				// Up to 4 pending connections wait for accept.
				this.mainSocket.Listen(4);
                // This is set only after Bind and Listen succeed. On failure OnError is raised
                // with empty names and the flag stays false.
                this.listening = true;
				this.mainSocket.BeginAccept(new AsyncCallback(this.OnClientConnect), null);
			}
            catch (Exception e)
            {
                if (this.OnError != null)
                    this.OnError(this, new HTTPServerErrorEventArgs(string.Empty, string.Empty, null, e));
            }
        }

        /// <summary>
        /// Adds a file to path mapping
        /// </summary>
        /// <param name="file">file name</param>
        /// <param name="fullPath">fully qualified path</param>
        public void AddFileMapping(string file, string fullPath)
        {
            lock (this.dictionaryLocker)
            {
                // A duplicate name throws ArgumentException here. A name that differs only in
                // letter case throws from Dictionary.Add on the lowercased key.
                if (filesToPaths.ContainsKey(file))
                    throw new ArgumentException("This file mapping is already used");
                
                this.filesToPaths.Add(file.ToLower(), fullPath);
            }   
        }

        /// <summary>
        /// Removes a mapping
        /// </summary>
        /// <param name="fileName">file name to remove</param>
        public void RemoveFileMapping(string fileName)
        {
            lock (dictionaryLocker)
            {
                // A null or unknown name is ignored.
                if (fileName != null && this.filesToPaths.ContainsKey(fileName.ToLower()))
                    this.filesToPaths.Remove(fileName.ToLower());
            }
        }

        /// <summary>
        /// Closes the HTTP server and all its active connections.
        /// </summary>
        public void Close()
        {
        	// mainSocket is created in Listen, so Listen must have run before Close.
        	lock(connectionsLocker)
			{
                List<Connection> toClose = new List<Connection>();
                // Closing a connection drops it from clientConnections, so they are closed from a
                // copy of the list.
                foreach (Connection c in this.clientConnections)
                {
                    toClose.Add(c);
                }
                foreach (Connection c in toClose)
                    c.Close();
			}
			this.mainSocket.Close();
			this.listening = false;
        }

        #region private methods

        private void OnClientConnect(IAsyncResult asyn)
        {
            try
            {
                // The next accept is started before this client is handled, so further clients can
                // connect meanwhile.
                this.mainSocket.BeginAccept(new AsyncCallback(OnClientConnect), null);

                lock (connectionsLocker)
                {
                    Connection newConnection = new Connection(this.mainSocket.EndAccept(asyn), this);
                    // When a connection closes, it drops itself from clientConnections through
                    // this handler.
                    newConnection.Closed += new EventHandler<EventArgs>(connection_Closed);
                    this.clientConnections.Add(newConnection);
                }
            }
            catch (ObjectDisposedException)
            {
                // The server was closed: the pending accept ends here.
            }
            catch (SocketException e)
            {
                if (this.OnError != null)
                    this.OnError(this, new HTTPServerErrorEventArgs(string.Empty, string.Empty, null, e));
            }
        }

        /// <summary>
        /// Cancels sending of a file. Do not expect the request to cancel immediately - there
        /// might be still some chunks to be downloaded.
        /// </summary>
        /// <param name="fileName">the file name to cancel</param>
        public void CancelSending(string fileName)
        {
            // Only sets a flag that the connection checks while sending. The name comparison is
            // exact and case-sensitive, unlike the lowercased mapping keys.
            lock (connectionsLocker)
            {
                foreach (Connection c in this.clientConnections)
                    lock (dictionaryLocker)
                    {
                        if (c.Sending && c.RequestFileName == fileName)
                            c.CancelSending = true;
                    }
            }
        }

        /// <summary>
        /// Connection has closed
        /// </summary>
        private void connection_Closed(object sender, EventArgs e)
        {
            lock (connectionsLocker)
                this.clientConnections.Remove(sender as Connection);
        }

		/// <summary>
		/// These relay connection events as the server's own, with the server as sender.
		/// </summary>
		internal void OnConnectionError (HTTPServerErrorEventArgs e)
		{
			if (OnError != null)
				OnError (this, e);
		}
		
		internal void OnConnectionSendProgressChanged (HTTPServerSendProgressChangedEventArgs e)
		{
			if (OnSendProgressChanged != null)
				OnSendProgressChanged (this, e);
		}
		
		internal void OnConnectionSendCompleted (HTTPServerSendCompletedEventArgs e)
		{
			if (OnSendCompleted != null)
				OnSendCompleted (this, e);
		}
		
		internal void OnConnectionSendCanceled (HTTPServerSendCanceledEventArgs e)
		{
			if (OnSendCanceled != null)
				OnSendCanceled (this, e);
		}
		
		internal void OnConnectionSendStarted (HTTPServerSendStartedEventArgs e)
		{
			if (OnSendStarted != null)
				OnSendStarted (this, e);
		}
		#endregion
	}
}
