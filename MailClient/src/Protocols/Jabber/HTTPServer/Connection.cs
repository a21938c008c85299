/*
 * Serves files over a small HTTP exchange on one accepted socket. The constructor starts an
 * asynchronous receive at once. Each completed receive decodes the bytes as UTF-8, splits them
 * into requests at blank lines, handles the requests in turn and then posts the next receive, so
 * both parsing and sending run on the receive callback's thread. A GET is answered with a header
 * and the file in chunks when its path, with slashes trimmed and lower-cased, is a key in the
 * server's filesToPaths; start, progress, cancel and completion are reported back to the server,
 * and anything else gets a 404. A zero-byte read or any exception in the receive callback closes
 * the socket, which raises Closed.
 */
using System.Net.Sockets;
using System;
using System.Text;
using System.IO;
using System.Runtime.CompilerServices;

namespace MailClient.Protocols.Jabber.HTTPServer
{
    public class Connection
    {
        #region Delegates
        /// <summary>
        /// Created on the first WaitForData and reused for every later BeginReceive, so each
        /// receive completes in OnDataReceived.
        /// </summary>
        public AsyncCallback workerCallBack;
        #endregion

        #region Private Fields
        /// <summary>
        /// Also sizes the buffer allocated for each file transfer in sendFile.
        /// </summary>
        private const int MAXIMUMSENTBUFFERSIZE = 64000; //this is the limit imposed by winNt and Win2000;
        private Socket currentSocket;
        /// <summary>
        /// At most 8192 bytes arrive per receive; each receive is decoded and split on its own,
        /// with nothing carried over to the next one.
        /// </summary>
        private byte[] receivedDataBuffer = new byte[1024 * 8];
        private HTTPServer server;
        /// <summary>
        /// Backing delegate for Closed; add and remove are synchronized so handlers can be attached
        /// from other threads while Close may be reading it.
        /// </summary>
        private EventHandler<EventArgs> internalClosed;
        
        /// <summary>
        /// Set to a new value in the constructor, giving each connection its own identifier.
        /// </summary>
        private Guid socketGuid;
        /// <summary>
        /// True only while processMessage is inside sendFile.
        /// </summary>
        private bool sending;
        /// <summary>
        /// Checked before every send in sendFile; once it is set the transfer stops, the cancel
        /// event is raised, and processMessage closes the connection instead of replying 404.
        /// </summary>
        private bool cancelSending;
        private string requestFileName;
        #endregion

        #region Events
        public event EventHandler<EventArgs> Closed
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                internalClosed += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                internalClosed -= value;
            }
        }
        #endregion

        #region Properties
        public Socket CurrentSocket
        {
            get
            {
                return currentSocket;
            }
        }
        public Guid SocketGuid
        {
            get
            {
                return socketGuid;
            }
        }
        public bool Sending
        {
            get
            {
                return sending;
            }
        }
        public bool CancelSending
        {
            get
            {
                return cancelSending;
            }
            set
            {
                cancelSending = true;
            }
        }
        
        /// <summary>
        /// Lower-cased name of the file being sent, empty when no transfer is running.
        /// </summary>
        public string RequestFileName
        {
            get
            {
                return requestFileName;
            }
            
        }
        #endregion

        #region Public Methods
        //Constructors
        public Connection(Socket socket, HTTPServer server)
        {
            this.currentSocket = socket;
            this.server = server;
            sending = false;
            cancelSending = false;
            requestFileName = string.Empty;
            this.socketGuid = Guid.NewGuid();
            // Receiving starts from the constructor, so the socket must already be connected and
            // the other fields set before this call.
            this.WaitForData();
        }

        //Methods
        public void WaitForData()
        {
            try
            {
                if (workerCallBack == null)
                {
                    workerCallBack = new AsyncCallback(OnDataReceived);
                }

                // After Close, CurrentSocket is null and this call throws; the empty catch absorbs
                // that, so a closed connection simply stops receiving.
                CurrentSocket.BeginReceive(receivedDataBuffer, 0, receivedDataBuffer.Length, SocketFlags.None, workerCallBack, null);
            }
            catch { }
        }

        public void OnDataReceived(IAsyncResult asyn)
        {
            try
            {
                int size = 0;

                // Close sets the socket to null, so a receive that finishes after Close skips
                // EndReceive and, with size 0, calls Close again, which then does nothing.
                if (CurrentSocket != null)
                {
                    size = CurrentSocket.EndReceive(asyn);
                }
                // A zero-byte read means the remote side has shut down its sending direction.
                if (size == 0)
                {
                    Close();
                }
                else
                {
                    #region Prilagaja se za HTTP protokol.
                    //Zapišemo sporocilo v string
                    char[] chars = new char[size];
                    Decoder d = Encoding.UTF8.GetDecoder(); //Decoder anlizira razlicne binarne pos--> znake;
                    // A fresh decoder is made for every receive, and chars is sized by bytes,
                    // which is enough because UTF-8 never yields more characters than bytes.
                    int charLen = d.GetChars(receivedDataBuffer, 0, size, chars, 0);
                    string textRead;

                    //dekodiramo sporocilo
                    textRead = new string(chars);
                    // Keeps only the decoded characters; when multi-byte sequences make charLen
                    // smaller than size, the rest of the array holds unused '\0' characters.
                    textRead = textRead.Substring(0, charLen);

                    // Each header block ends with a blank line, so each request becomes one entry;
                    // "GET /a HTTP/1.1\r\nHost: x\r\n\r\n" yields one entry, and empty pieces are
                    // dropped.
                    string[] prijave = textRead.Split(new string[] { "\r\n\r\n" }, StringSplitOptions.RemoveEmptyEntries);

                    //naredi prijave iz sporocil
                    for (int i = 0; i < prijave.Length; i++)
                    {
                        // Requests run one after another on this thread, so a file send holds back
                        // both the next request and the next receive until it finishes.
                        this.processMessage(prijave[i]);
                    }
                    // Posted only after every request is handled, so at most one receive is
                    // pending at a time.
                    WaitForData();
                    #endregion
                }
            }
            catch (SocketException se)
            {
                if (se.ErrorCode == 10054)
                {
                    //Error Code: 10054 == A current connection was forcibly closed by the remote host
                    Close();
                }
                else
                {
                    Close();
                }
            }
            catch (IOException)
            {
                Close();
            }
            catch (Exception)
            {
                Close();
            }
        }

        public void Close()
        {
            // The socket is taken out at once, so a second Close, even one on another thread (a
            // receive ending while the server closes it), does nothing and Closed is raised only once.
            Socket socket = System.Threading.Interlocked.Exchange(ref currentSocket, null);
            if (socket != null)
            {
                try
                {
                    // Shutdown can throw when the peer has already reset the connection; that is
                    // ignored so the socket is still closed and Closed still raised.
                    socket.Shutdown(SocketShutdown.Both);
                }
                catch (SocketException) { }
                socket.Close();
                if (internalClosed != null)
                    internalClosed(this, EventArgs.Empty);
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Sets error when there are no lines, the request line does not split into exactly three
        /// parts, the method is not GET, the path is empty after trimming slashes, or the path is
        /// not in filesToPaths. For example, "GET /Photo.JPG HTTP/1.1" gives requestedFile
        /// "Photo.JPG" and looks up "photo.jpg".
        /// </summary>
        private void processMessage(string message)
        {
            bool error = false;
            string requestedFile = string.Empty;
            string[] messageLines = message.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            if (messageLines.Length == 0)
            {
                error = true;
            }
            else
            {

                string[] lines = messageLines[0].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (lines.Length != 3)
                {
                    error = true;
                }
                else if (lines[0].ToLower() != "get")
                {
                    error = true;
                }
                else
                {
                    // Trim strips slashes from both ends, so "/dir/a.txt/" becomes "dir/a.txt".
                    requestedFile = lines[1].Trim(new char[] { '/' });
                    if (requestedFile == string.Empty)
                    {
                        error = true;
                    }
                    else
                    {
                        if (!this.server.filesToPaths.ContainsKey(requestedFile.ToLower()))
                        {
                            error = true;
                        }
                        else
                        {
                            this.requestFileName = requestedFile.ToLower();
                            // sending and requestFileName are set only around the sendFile call
                            // and are reset afterwards, whether it returned true or false.
                            this.sending = true;
                            error = !this.sendFile(this.server.filesToPaths[requestedFile.ToLower()]);
                            this.sending = false;
                            requestFileName = string.Empty;
                        }
                    }
                }
            }

            // A canceled send also arrives here as an error, but then the connection is closed
            // with no 404 and no error event.
            if (error)
            {
                if (!this.cancelSending)
                {
                    // The 404 goes out on the same connection, which stays open for later
                    // requests.
                    sendError("404", "Not Found");
                    this.server.OnConnectionError(new HTTPServerErrorEventArgs(requestedFile, this.server.filesToPaths.ContainsKey(requestedFile) ? this.server.filesToPaths[requestedFile.ToLower()] : string.Empty, this, null));
                }
                else
                {
                    this.Close();
                }
            }
            else
            {
                // Completion reports both the file name and its mapped path in lower case.
                this.server.OnConnectionSendCompleted(new HTTPServerSendCompletedEventArgs(requestedFile.ToLower(), this.server.filesToPaths[requestedFile.ToLower()].ToLower(), this));
            }

        }

        private void sendError(string errCode, string message)
        {
            // Example: ("404", "Not Found") gives "HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\n\r\n";
            // without a length a client that keeps the connection open waits for a body.
            string text = string.Format("HTTP/1.1 {0} {1}\r\nContent-Length: 0\r\n\r\n", errCode, message);

            byte[] byReply = Encoding.UTF8.GetBytes(text);
            long lengthToSend = byReply.Length;
            int totalsent = 0;

            while (totalsent < lengthToSend)
            {
                try
                {
                    totalsent += CurrentSocket.Send(byReply);
                }
                catch
                {
                    // Send failures are not reported from here; the caller still raises its
                    // connection error event.
                    break;
                }
            }
        }

        /// <summary>
        /// Returns true only when the header and the whole file have been sent, and false on cancel
        /// or on an exception inside the send loops. The header goes first so the client knows
        /// Content-Length before any file bytes arrive.
        /// </summary>
        private bool sendFile(string sourceFilePath)
        {
            //Naredi Header
            long fileLength = new FileInfo(sourceFilePath).Length;
            // Content-Type comes from the file extension and Content-Length is the file size in
            // bytes, so for a 100000-byte file the client reads exactly that many bytes after the
            // blank line.
            string text = string.Format("HTTP/1.1 {0} OK\r\nContent-Type: {1}\r\nContent-Length: {2}\r\n\r\n", 
                "200", 
                Utils.Utils.GetFileType(Path.GetExtension(sourceFilePath)), 
                fileLength.ToString());

            byte[] byReply = Encoding.UTF8.GetBytes(text);
            DateTime lastProgressChangedEvent = DateTime.MinValue;
            long lengthToSend = byReply.Length;
            int totalsent = 0;

            // Started is raised before any byte is sent, including the header.
            this.server.OnConnectionSendStarted(new HTTPServerSendStartedEventArgs(requestFileName, sourceFilePath, this));

            while (totalsent < lengthToSend)
            {
                try
                {
                    // Cancel is checked before each send call, so it takes effect between sends,
                    // not during one.
                    if (this.cancelSending)
                    {
                        this.server.OnConnectionSendCanceled(new HTTPServerSendCanceledEventArgs(requestFileName, sourceFilePath, this));
                        return false;
                    }
                    totalsent += CurrentSocket.Send(byReply);
                }
                catch
                {
                    return false;
                }
            }

            //Potem poslje file
            using (FileStream fs = new FileStream(sourceFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // The header buffer variable is reused for the file chunks.
                byReply = new byte[MAXIMUMSENTBUFFERSIZE];
                lengthToSend = fileLength;
                totalsent = 0;
                int sentCurrent = 0;

                while (totalsent < lengthToSend)
                {
                    try
                    {
                        //Opening the segment of maximum alowable buffer size.
                        int lengthToRead = (int)Math.Min(MAXIMUMSENTBUFFERSIZE, lengthToSend - totalsent);
                        fs.Read(byReply, 0, lengthToRead);

                        //Sending the opened segment
                        sentCurrent = 0;
                        while (sentCurrent < lengthToRead)
                        {
                            if (this.cancelSending)
                            {
                                this.server.OnConnectionSendCanceled(new HTTPServerSendCanceledEventArgs(requestFileName, sourceFilePath, this));
                                return false;
                            }
                            // Sends the rest of the chunk from the current offset, so partial
                            // sends continue where they stopped.
                            int sent = CurrentSocket.Send(byReply, sentCurrent, lengthToRead - sentCurrent, SocketFlags.None);
                            totalsent += sent;
                            sentCurrent += sent;
                            // Progress is raised at most about every 300 ms, plus once more when
                            // the last byte is sent, so the final count is reported.
                            if (DateTime.Now > lastProgressChangedEvent + new TimeSpan(0, 0, 0, 0, 300) || totalsent == (int)lengthToSend)
                            {
                                this.server.OnConnectionSendProgressChanged(new HTTPServerSendProgressChangedEventArgs(requestFileName, sourceFilePath, this, totalsent, (int)lengthToSend));
                                lastProgressChangedEvent = DateTime.Now;
                            }
                        }

                    }
                    catch
                    {
                        return false;
                    }
                }
            }

            return true;
        }
        #endregion


    }
}
