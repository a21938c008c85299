/*
 * Runs an IMAP client session over a stream. A dedicated receive thread reads server lines and
 * dispatches them, while callers on other threads write tagged commands and either block for the
 * reply or return at once. Open wraps the stream, starts the receiver and waits for the greeting,
 * which sets the first state; StartTls, Login and Authenticate then move the session forward. Each
 * command written is filed in queuedCommands under its tag until ParseNormal matches the tagged
 * reply and finishes it. Untagged lines become Notification events, continuation lines go to the
 * parameter being written, and end of stream or a server BYE runs DisconnectCleanup, which
 * finishes pending commands and raises Disconnected.
 */
#region * Using *

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

using MailClient.Resources.Protocols.Imap;
using MailClient.Utils;

#endregion

namespace MailClient.Imap.Base
{
    /// <summary>
    /// Imap connection.
    /// </summary>
    public class Connection : IDisposable
    {
        #region * Variables *

        /// <summary>
        /// Commands written but not yet answered, keyed by their tag ("A0", "A1", ...). Sending
        /// threads and the receive thread both touch it, always under a lock on the dictionary
        /// itself.
        /// </summary>
        readonly Dictionary<String, Command> queuedCommands;

        /// <summary>
        /// sendLock serializes everything written to streamWriter, so tags and command lines never
        /// interleave; connectLock keeps Open and DisconnectCleanup from running over each other.
        /// </summary>
        readonly object sendLock, connectLock;
        /// <summary>
        /// Set only while RunCommandAsync is inside SpecialParameter.Output, so the receive thread
        /// can hand a "+" continuation line to it; while null, continuation lines are ignored.
        /// </summary>
        SpecialParameter literalParameter;

        /// <summary>
        /// True from the moment Idle sends IDLE until the next RunCommandAsync sends DONE; volatile
        /// because it is read across threads.
        /// </summary>
        volatile bool idling;
        Command idleCommand;

        /// <summary>
        /// Replaced by Open and again after a successful STARTTLS.
        /// </summary>
        Thread receiveThread;

        /// <summary>
        /// netStream is the raw or TLS stream used for writing and closing; netReadStream is a
        /// 4096-byte buffered view of it, read only through streamReader.
        /// </summary>
        Stream netStream, netReadStream;
        StreamWriter streamWriter;
        UnbufferedTextReader streamReader;

        /// <summary>
        /// Counter behind GetSessionId; Open resets it to 0.
        /// </summary>
        int sessionId;

        /// <summary>
        /// Written by the receive thread (greeting, cleanup) and by callers, hence volatile; the
        /// receive loop stops as soon as it reads Disconnected.
        /// </summary>
        volatile ConnectionState connectionState;

        /// <summary>
        /// Signalled when the greeting is parsed or the connection is torn down, which ends the
        /// 30-second wait in Open.
        /// </summary>
        ManualResetEvent greetingsEvent;
        string greetingsLine;

        #endregion

        #region * Events *

        /// <summary>
        /// Event raised when the server sends an untagged response.
        /// </summary>
        public event EventHandler<NotificationEventArgs> Notification;

        /// <summary>
        /// Event raised when the connection is terminated by the server.
        /// </summary>
        public event EventHandler<DisconnectEventArgs> Disconnected;

        #endregion

        #region * Properties *

        /// <summary>
        /// Gets the current state of the connection.
        /// </summary>
        public ConnectionState ConnectionState
        {
            get
            {
                return connectionState;
            }
        }

        /// <summary>
        /// Gets the initial greeting received from the server, on connection.
        /// </summary>
        public string GreetingsLine
        {
            get
            {
                return greetingsLine;
            }
        }

        #endregion

        #region * Constructor *

        /// <summary>
        /// Initializes a new instance of the <see cref="MailClient.Imap.Base.Connection"/> class.
        /// </summary>
        public Connection()
        {
            greetingsEvent = new ManualResetEvent(false);

            queuedCommands = new Dictionary<string, Command>();
            connectLock = new object();
            sendLock = new object();
            connectionState = ConnectionState.Disconnected;
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~Connection()
        {
            // An instance that was never opened is still Disconnected, so the Close inside Dispose
            // does nothing for it.
            Dispose();
        }

        #endregion

        #region * Open, Close, Dispose *

        #region · Open (Plain) ·

        /// <summary>
        /// Opens the specified stream.
        /// </summary>
        /// <param name="stream">The stream to use.</param>
        /// <exception cref="System.InvalidOperationException" />
        /// <exception cref="System.IO.IOException" />
        public void Open(Stream stream)
        {
            // Open joins the current receive thread below, so calling it from that thread would
            // wait on itself forever.
            if ((Thread.CurrentThread == receiveThread))
            {
                throw new InvalidOperationException();
            }

            // Waits for a previous session's receiver to exit before its fields are replaced; it
            // exits once the old stream ends or the state reads Disconnected.
            if (receiveThread != null)
            {
                receiveThread.Join();
            }

            lock (connectLock)
            {
                idling = false;
                sessionId = 0;

                netStream = stream;

                // Reads go through a buffer while writes go straight to the stream; the writer
                // emits UTF-8 without a byte order mark and CRLF line endings, as IMAP lines
                // require.
                netReadStream = new BufferedStream(stream, 4096);
                streamWriter = new StreamWriter(netStream, new UTF8Encoding(false)) { NewLine = "\r\n" };
                streamReader = new UnbufferedTextReader(netReadStream);
                // ParseReply treats the first line received in this state as the greeting.
                connectionState = ConnectionState.ConnectionEstablished;

                // Reset before the receiver starts, so a signal left over from an earlier session
                // cannot end the wait early.
                greetingsEvent.Reset();

                receiveThread = new Thread(ReceiveWorker);
                receiveThread.Name = "IMAP Receiver";
                receiveThread.Start();
            }

            // Returns once the greeting is parsed or DisconnectCleanup signals; a greeting other
            // than "* OK" or "* PREAUTH" leaves ConnectionState at Disconnected without throwing
            // here. After 30 seconds with neither, the session is closed and an IOException is
            // thrown.
            if (!greetingsEvent.WaitOne(30000, false))
            {
                Close();
                throw new IOException(Base_base.NoServerResponseWithin);
            }
        }

        #endregion

        #region · Open (Secured) ·

        /// <summary>
        /// Opens the specified receive host.
        /// </summary>
        /// <param name="receiveHost">The receive host.</param>
        /// <param name="receivePort">The receive port.</param>
        /// <param name="explicitSsl">if set to <c>true</c> [explicit SSL].</param>
        public void Open(string receiveHost, Int32 receivePort, bool explicitSsl)
        {
            TcpClient netClient = new TcpClient(receiveHost, receivePort);

            // Without explicit SSL the socket stream is used as is; StartTls can still upgrade it
            // later.
            if (!explicitSsl)
            {
                Open(netClient.GetStream());
                return;
            }

            // The handshake offers TLS 1.2, 1.1 and 1.0, sends no client certificate and skips
            // revocation checking; a certificate that CertificateValidationCallback rejects makes
            // AuthenticateAsClient throw before Open is reached.
            SslStream tlsStream = new SslStream(netClient.GetStream(), false, CertificateValidationCallback);
            tlsStream.AuthenticateAsClient(receiveHost, null, SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls, false);
            Open(tlsStream);
        }

        #endregion

        #region · Close ·

        /// <summary>
        /// Closes this instance.
        /// </summary>
        public void Close()
        {
            // Does nothing once Disconnected, so Close and Dispose can both run it.
            if (connectionState != ConnectionState.Disconnected)
            {
                Command logoutCommand = new Command("LOGOUT");
                using (logoutCommand)
                {
                    // The state is set first so the receive loop stops and the DisconnectCleanup
                    // that follows reports alreadyDisconnected as true.
                    connectionState = ConnectionState.Disconnected;

                    // The send lock is awaited for at most 200 ms, so Close does not hang behind a
                    // sender that is itself blocked, such as RunCommandAsync waiting for IDLE to
                    // complete. Monitor is re-entrant, so RunCommandAsync can take the same lock
                    // again.
                    if (Monitor.TryEnter(sendLock, 200))
                    {
                        RunCommandAsync(logoutCommand);
                        Monitor.Exit(sendLock);
                    }

                    // Closing the stream makes the receiver's pending ReadLine end or throw, which
                    // leads it into DisconnectCleanup.
                    netStream.Close();
                }
            }
        }

        #endregion

        #region · Dispose ·

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            Close();

            // Joining the receiver lets its DisconnectCleanup finish before greetingsEvent is
            // closed; the thread check avoids a self-join when Dispose is called on the receive
            // thread, for example from a Disconnected handler.
            if ((Thread.CurrentThread != receiveThread) && (receiveThread != null))
            {
                receiveThread.Join();
            }

            greetingsEvent.Close();

            if (idleCommand != null)
            {
                idleCommand.Dispose();
                idleCommand = null;
            }

            GC.SuppressFinalize(this);
        }

        #endregion

        #endregion

        #region * StartTLS *

        /// <summary>
        /// Worker for the STARTTLS command. If this exception is raised on the receive thread, it
        /// passes through ParseReply to ReceiveWorker's outer catch, which ends the thread without
        /// DisconnectCleanup and so leaves the plain stream open for the TLS handshake.
        /// </summary>
        static void StartTlsWorker(Command command)
        {
            if (command.Response.Status == "OK")
            {
                throw new OperationCanceledException();
            }
        }

        /// <summary>
        /// Starts the Transport Layer Security (TLS) encryption layer.
        /// </summary>
        /// <param name="targetHost">The target host.</param>
        /// <returns>The response for this command.</returns>
        /// <exception cref="System.IO.IOException" />
        public BasicResponse StartTls(string targetHost)
        {
            BasicResponse result;

            using (Command startTlsCommand = new Command("STARTTLS", StartTlsWorker))
            {
                result = RunCommand(startTlsCommand);
                if (result.Status == "OK")
                {
                    // Joining the old receiver guarantees no thread is still reading the plain
                    // stream when the TLS handshake starts on it.
                    receiveThread.Join();
                }
            }

            if (result.Status == "OK")
            {
                // The TLS layer wraps the existing stream; reader and writer are rebuilt on it and
                // a new receiver started, while the tag counter carries on from where it was.
                SslStream tlsStream = new SslStream(netStream, false, CertificateValidationCallback);
                tlsStream.AuthenticateAsClient(targetHost, null, SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls, false);

                netStream = tlsStream;

                netReadStream = new BufferedStream(netStream, 4096);
                streamWriter = new StreamWriter(netStream, new UTF8Encoding(false)) { NewLine = "\r\n" };
                streamReader = new UnbufferedTextReader(netReadStream);

                receiveThread = new Thread(ReceiveWorker);
                receiveThread.Name = "IMAP Receiver";
                receiveThread.Start();
            }
            else
            {
                // Any reply other than OK ends the session.
                Close();
            }

            return result;
        }

        #endregion

        #region * Authenticate *

        /// <summary>
        /// Authenticates the current connection using the specified scheme.
        /// </summary>
        /// <param name="scheme">The scheme.</param>
        /// <param name="credential">The credentials.</param>
        /// <returns>The response for this command.</returns>
        /// <exception cref="System.IO.IOException" />
        public BasicResponse Authenticate(Sasl.ISaslMechanism scheme, Sasl.IClientCredential credential)
        {
            return Authenticate(scheme, credential, false);
        }

        /// <summary>
        /// Authenticates the current connection using the specified scheme.
        /// </summary>
        /// <param name="scheme">The scheme.</param>
        /// <param name="credential">The credentials.</param>
        /// <param name="useInitialResponse">if set to <c>true</c> sends a base64-encoded string to the server if possible.</param>
        /// <returns>The response for this command.</returns>
        /// <exception cref="System.IO.IOException" />
        public BasicResponse Authenticate(Sasl.ISaslMechanism scheme, Sasl.IClientCredential credential, bool useInitialResponse)
        {
            BasicResponse response;
            Command command = new Command("AUTHENTICATE", new AuthenticateParameter(scheme, credential, useInitialResponse));
            try
            {
                response = RunCommand(command);
            }
            finally
            {
                if (command != null)
                {
                    command.Dispose();
                }
            }

            // On OK the message text may carry a response code, such as "[CAPABILITY IMAP4rev1
            // IDLE] Authenticated", which CheckCapabilityResponse turns into a notification.
            if (response.Status == "OK")
            {
                connectionState = ConnectionState.Authenticated;
                CheckCapabilityResponse(response.Message);
            }

            return response;
        }

        #endregion

        #region * Login *

        /// <summary>
        /// Identifies the client to the server and sends the plaintext password as an argument.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="password">The password.</param>
        /// <returns>The response for this command.</returns>
        /// <exception cref="System.IO.IOException" />
        public BasicResponse Login(string name, string password)
        {
            BasicResponse response;
            // Because the command name is LOGIN, RunCommandAsync traces these two arguments as
            // "***".
            Command command = new Command("LOGIN", new QuotedParameter(name), new QuotedParameter(password));
            try
            {
                response = RunCommand(command);
            }
            finally
            {
                if (command != null)
                {
                    command.Dispose();
                }
            }

            if (response.Status == "OK")
            {
                connectionState = ConnectionState.Authenticated;
                CheckCapabilityResponse(response.Message);
            }

            return response;
        }

        #endregion

        #region * Private methods *

        #region · DisconnectCleanup ·

        /// <summary>
        /// Tears the session down after end of stream, a server BYE, an unexpected line or Close.
        /// </summary>
        void DisconnectCleanup()
        {
            bool alreadyDisconnected;

            // Holding connectLock keeps a concurrent Open from installing new streams while the
            // old ones are being closed.
            lock (connectLock)
            {
                alreadyDisconnected = (connectionState == ConnectionState.Disconnected);
                connectionState = ConnectionState.Disconnected;

                // Queued commands are finished before sendLock is taken, because a sender may hold
                // sendLock while waiting for the IDLE command to complete; finishing that command
                // lets it go on and release the lock.
                lock (queuedCommands)
                {
                    foreach (KeyValuePair<string, Command> commandPair in queuedCommands)
                    {
                        commandPair.Value.Finish(new BasicResponse("BYE", "Connection terminated"));
                    }
                    queuedCommands.Clear();
                }

                // A second pass under sendLock finishes any command a sender queued after the
                // first pass and before the lock was acquired.
                lock (sendLock)
                {
                    lock (queuedCommands)
                    {
                        foreach (KeyValuePair<string, Command> commandPair in queuedCommands)
                        {
                            commandPair.Value.Finish(new BasicResponse("BYE", "Connection terminated"));
                        }
                        queuedCommands.Clear();
                    }

                    // Closing may fail on a stream that is already broken; the failure is ignored
                    // so the waiters below are still released.
                    try
                    {
                        streamReader.Close();
                        streamWriter.Close();
                    }
                    catch
                    { }

                    // Releases Open if it is still waiting for a greeting.
                    greetingsEvent.Set();
                }

                if (Disconnected != null)
                {
                    // The argument tells handlers whether the state was already Disconnected
                    // before this cleanup ran, as it is after Close or a rejected greeting.
                    Disconnected(this, new DisconnectEventArgs(alreadyDisconnected));
                }
            }
        }

        #endregion

        #region · ReceiveWorker ·

        /// <summary>
        /// Body of the receive thread: reads one line at a time until end of stream or until the
        /// state becomes Disconnected. IOException, ObjectDisposedException and
        /// NotSupportedException, as raised when the stream is closed under it, end the loop and
        /// run DisconnectCleanup. An OperationCanceledException from ParseReply skips that call,
        /// since the BYE and unknown-line paths have already run DisconnectCleanup and STARTTLS
        /// needs the streams left open.
        /// </summary>
        void ReceiveWorker()
        {
            try
            {
                try
                {
                    while (connectionState != ConnectionState.Disconnected)
                    {
                        string receivedLine = streamReader.ReadLine();
                        if (receivedLine == null)
                        {
                            break;
                        }

                        ParseReply(receivedLine);
                    }
                }
                catch (IOException)
                { }
                catch (ObjectDisposedException)
                { }
                catch (NotSupportedException)
                { }

                DisconnectCleanup();
            }
            catch (OperationCanceledException)
            { }
        }

        #endregion

        #region · CheckCapabilityResponse ·

        /// <summary>
        /// Extracts a CAPABILITY response code from reply text. For "[CAPABILITY IMAP4rev1 IDLE]
        /// done", openBracket is 0, closeBracket 26 and firstSpace 11, so the code is the 10
        /// characters "CAPABILITY" and the capabilities are the 14 characters "IMAP4rev1 IDLE". A
        /// code without arguments, such as "[READ-WRITE] ok", yields "READ-WRITE]" and is ignored.
        /// </summary>
        void CheckCapabilityResponse(string line)
        {
            int openBracket = line.IndexOf('[');
            int closeBracket = line.IndexOf(']', openBracket + 1);
            if ((openBracket == -1) || (closeBracket == -1))
            {
                return;
            }

            int firstSpace = line.IndexOf(' ', openBracket + 1);
            if (firstSpace == -1)
            {
                return;
            }

            string responseCode = line.Substring(openBracket + 1, firstSpace - openBracket - 1);
            if (responseCode == "CAPABILITY")
            {
                string capabilities = line.Substring(firstSpace + 1, closeBracket - firstSpace - 1);

                if (Notification != null)
                {
                    Notification(this, new NotificationEventArgs(new CapabilityNotification(capabilities)));
                }
            }
        }

        #endregion

        #region · ParseUntagged ·

        void ParseUntagged(string line)
        {
            // A server BYE ends the session: cleanup runs here, and the exception stops
            // ReceiveWorker's loop.
            if (line.StartsWith("* BYE", StringComparison.InvariantCulture))
            {
                DisconnectCleanup();
                throw new OperationCanceledException();
            }

            Notification notif = MailClient.Imap.Base.Notification.FromUntaggedResponse(line, streamReader);
            if ((notif != null) && (Notification != null))
            {
                Notification(this, new NotificationEventArgs(notif));
            }
        }

        #endregion

        #region · ParseLiteral ·

        /// <summary>
        /// Handles a "+" continuation request. The first two characters are dropped, so "+ Ready"
        /// becomes "Ready" and a bare "+" becomes empty; the rest goes, together with the writer,
        /// to the parameter currently being written.
        /// </summary>
        void ParseLiteral(string line)
        {
            if (line.Length >= 2)
            {
                line = line.Substring(2);
            }
            else
            {
                line = string.Empty;
            }

            if (literalParameter != null)
            {
                literalParameter.Literal(streamWriter, line);
            }
        }

        #endregion

        #region · ParseNormal ·

        /// <summary>
        /// Handles a tagged completion. For "A3 OK LOGIN completed", firstSpace is 2 and
        /// secondSpace 5, giving tag "A3", status "OK" and text "LOGIN completed". A line with
        /// fewer than two spaces, such as "A3 OK", raises FormatException.
        /// </summary>
        void ParseNormal(string line)
        {
            int firstSpace = line.IndexOf(' ');
            int secondSpace = line.IndexOf(' ', firstSpace + 1);
            if ((firstSpace == -1) || (secondSpace == -1))
            {
                throw new FormatException(Base_base.ParseError);
            }

            string sessionId = line.Substring(0, firstSpace);

            Command commandInstance;
            lock (queuedCommands)
            {
                // A reply with an unknown tag is dropped; a command that already holds a response
                // is neither finished again nor removed.
                if (queuedCommands.TryGetValue(sessionId, out commandInstance))
                {
                    if (commandInstance.Response == null)
                    {
                        string responseStatus = line.Substring(firstSpace + 1, secondSpace - firstSpace - 1);
                        string responseLine = line.Substring(secondSpace + 1);

                        // Removal happens under the same lock as RunCommandAsync's error path, so
                        // only one side finishes the command.
                        queuedCommands.Remove(sessionId);
                        commandInstance.Finish(new BasicResponse(responseStatus, responseLine));
                    }
                }
            }
        }

        #endregion

        #region · ParseReply ·

        void ParseReply(string line)
        {
            string msg = "S: " + line;
            Trace.WriteLine(msg);

            // The first line of a session is the greeting: "* PREAUTH" skips login, "* OK"
            // requires it, and anything else, such as "* BYE", marks the connection Disconnected,
            // which ends the receive loop after this line.
            if (connectionState == ConnectionState.ConnectionEstablished)
            {
                if (line.StartsWith("* PREAUTH", StringComparison.InvariantCulture))
                {
                    connectionState = ConnectionState.Authenticated;
                }
                else if (line.StartsWith("* OK", StringComparison.InvariantCulture))
                {
                    connectionState = ConnectionState.NonAuthenticated;
                }
                else
                {
                    connectionState = ConnectionState.Disconnected;
                }

                greetingsLine = line;
                greetingsEvent.Set();
                return;
            }

            if (line.Length == 0)
            {
                return; // We don't need to do anything
            }

            try
            {
                // Every tag comes from GetSessionId and starts with 'A', so 'A' marks a tagged
                // reply; any other leading character closes the session.
                switch (line[0])
                {
                    case '*':
                        ParseUntagged(line);
                        break;
                    case '+':
                        ParseLiteral(line);
                        break;
                    case 'A':
                        ParseNormal(line);
                        break;
                    default:
                        DisconnectCleanup();
                        throw new OperationCanceledException(); // The connection will close automatically
                }
            }
            catch (Exception ex)
            {
                // The offending line is attached to whatever exception escapes before it is
                // rethrown.
                ex.Data.Add("Line", line);
                throw;
            }
        }

        #endregion

        #endregion

        #region * Send commands *

        #region · RunCommand ·

        /// <summary>
        /// Sends the given command to the server, waiting for the command to be completed, and returns its response.
        /// </summary>
        /// <param name="command">The command to be sent.</param>
        /// <returns>The given command's response.</returns>
        /// <exception cref="System.IO.IOException" />
        public BasicResponse RunCommand(Command command)
        {
            // Blocks until the command is finished, whether by its tagged reply, an I/O failure or
            // DisconnectCleanup.
            RunCommandAsync(command);
            command.CompletionEvent.WaitOne();

            return command.Response;
        }

        #endregion

        #region · RunCommandAsync ·

        /// <summary>
        /// Sends the given command to the server, without waiting for the command to be completed.
        /// </summary>
        /// <param name="command">The command to be sent.</param>
        /// <exception cref="System.IO.IOException" />
        public void RunCommandAsync(Command command)
        {
            lock (sendLock)
            {
                // The tag is taken before the state check, so the counter advances even for
                // commands that are never written.
                string sessionId = GetSessionId();

                if (connectionState == ConnectionState.Disconnected)
                {
                    command.Finish(new BasicResponse("BYE", ""));
                    return;
                }

                try
                {
                    // The server takes no other command while IDLE is active, so DONE is sent and
                    // the IDLE command's tagged reply awaited, still under sendLock, before the
                    // new command goes out.
                    if (idling)
                    {
                        Trace.WriteLine("C: DONE");

                        streamWriter.WriteLine("DONE");
                        streamWriter.Flush();

                        if (idleCommand != null)
                        {
                            idleCommand.CompletionEvent.WaitOne();

                            idleCommand.Dispose();
                            idleCommand = null;
                        }

                        idling = false;
                    }
                }
                catch
                {
                    // A failure while ending IDLE finishes the new command with a local BYE
                    // without queuing it.
                    command.Finish(new BasicResponse("BYE", "I/O error"));
                    return;
                }


                try
                {
                    lock (queuedCommands)
                    {
                        // Queued before anything is written, so a fast reply always finds its tag.
                        queuedCommands.Add(sessionId, command);
                    }

                    // A command goes out as tag, name and space-separated parameters followed by
                    // CRLF, for example "A5 SELECT INBOX".
                    string lineToSend = sessionId + " " + command.Name;
                    Trace.Write("C: " + lineToSend);

                    streamWriter.Write(lineToSend);
                    foreach (object parameter in command.Parameters)
                    {
                        // An IdleParameter gets no separating space.
                        if (!(parameter is IdleParameter))
                        {
                            streamWriter.Write(" ");
                            Trace.Write(" ");
                        }

                        // Special parameters write themselves: pending text is flushed first so
                        // the server has the line so far, and literalParameter is set so
                        // ParseLiteral can route continuation lines to it during Output. If Output
                        // returns false, the line is not completed and the command stays queued
                        // until a tagged reply or DisconnectCleanup finishes it.
                        SpecialParameter literal = parameter as SpecialParameter;
                        if (literal != null)
                        {
                            streamWriter.Flush();

                            literalParameter = literal;

                            if (!literalParameter.Output(streamWriter, command))
                            {
                                literalParameter = null;
                                return;
                            }

                            literalParameter = null;
                        }
                        else
                        {
                            lineToSend = parameter.ToString();
                            // LOGIN arguments are credentials, so only "***" is traced for them.
                            Trace.Write(command.Name == "LOGIN" ? "***" : lineToSend);
                            streamWriter.Write(lineToSend);
                        }
                    }
                    Trace.WriteLine("");

                    streamWriter.WriteLine();
                    streamWriter.Flush();
                }
                catch
                {
                    // The receive thread or DisconnectCleanup may already have removed and
                    // finished the command; finishing it only when this removal succeeds keeps it
                    // from being finished twice.
                    bool removed;
                    lock (queuedCommands)
                    {
                        removed = queuedCommands.Remove(sessionId);
                    }

                    if (removed)
                    {
                        command.Finish(new BasicResponse("BYE", "I/O error (stream disposed)"));
                    }
                }
            }
        }

        #endregion

        #endregion

        #region * Idle *

        /// <summary>
        /// Puts the connection into the IDLE state.
        /// </summary>
        /// <exception cref="System.IO.IOException" />
        public void Idle()
        {
            // Does nothing when already idling or disconnected; otherwise IDLE is sent without
            // waiting, and setting idling makes the next RunCommandAsync end it with DONE first.
            lock (sendLock)
            {
                if (idling)
                {
                    return;
                }

                if (connectionState == ConnectionState.Disconnected)
                {
                    return;
                }

                // Kept in idleCommand so RunCommandAsync can wait for its completion and both it
                // and Dispose can dispose it.
                idleCommand = new Command("IDLE", new IdleParameter());
                RunCommandAsync(idleCommand);

                idling = true;
            }
        }

        #endregion

        #region * Static methods *

        /// <summary>
        /// Accepts the server certificate only when chain and host name checks reported no errors.
        /// </summary>
        static bool CertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        #endregion

        #region * Misc methods *

        /// <summary>
        /// Produces "A0", "A1" and so on; it is called only inside sendLock, so increments do not
        /// race.
        /// </summary>
        string GetSessionId()
        {
            return "A" + (sessionId++);
        }

        #endregion
    }
}
