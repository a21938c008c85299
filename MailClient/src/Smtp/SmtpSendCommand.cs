/*
 * Delivers a batch of mail items over one SMTP or LMTP session: Execute connects, runs one MAIL
 * FROM, RCPT TO and then BURL or DATA transaction per item, raises SentMails for each accepted
 * item, and ends with QUIT. Connect opens the TCP socket, wraps it in TLS at once if so
 * configured, reads the 220 greeting, learns capabilities with EHLO, LHLO or HELO, upgrades with
 * STARTTLS when configured, and authenticates with SASL. The fields server, netStream, rdStream
 * and wrStream are replaced as TLS is layered on, so later reads and writes use the newest stream.
 * ReadReply and the SendCommand overloads carry every command and reply.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using MailClient.Accounts;
using MailClient.Commands;
using MailClient.Mail;
using MailClient.Resources;
using MailClient.Storage;
using MailClient.Storage.Application.Mail;
using MailClient.UI.Forms;
using MailClient.Utils;
using Environment = System.Environment;


namespace MailClient.Smtp
{
    /// <summary>
    /// Sends a mail message.
    /// </summary>
    class SmtpSendCommand : Command
    {
        private SmtpAccount account;
        private Credentials credentials;
        private IEnumerable<MailItem> items;
        /// <summary>
        /// Kept open for the whole session; its ReceiveTimeout also bounds each line read in
        /// ReadReply.
        /// </summary>
        private TcpClient server;
        /// <summary>
        /// Starts as the raw socket stream and is replaced by an SslStream for implicit TLS or
        /// after STARTTLS; message bodies are written to it directly.
        /// </summary>
        private Stream netStream;
        private Encoding encoding;
        /// <summary>
        /// Starts unbuffered and is swapped for a StreamReader once it is settled whether TLS will
        /// run on the same stream.
        /// </summary>
        private TextReader rdStream;
        private TextWriter wrStream;
        /// <summary>
        /// Filled from the EHLO reply's AUTH line and passed to SaslFactory to choose a mechanism;
        /// reset to empty on every greeting.
        /// </summary>
        private string[] supportedAuthSchemes;
        /// <summary>
        /// Set only from the most recent EHLO or LHLO reply, so the greeting after STARTTLS
        /// replaces what was learned in plain text.
        /// </summary>
        private bool capabilityStartTls = false;
        private bool capabilityBurl = false;

        #region Events 

        /// <summary>
        /// Raised once per item whose transaction the server accepted; items that failed with
        /// MailSendException do not raise it.
        /// </summary>
        public event EventHandler<ItemEventArgs<MailItem>> SentMails;

        #endregion Events

        public SmtpSendCommand(SmtpAccount account, Credentials credentials, IEnumerable<MailItem> items)
        {
            this.account = account;
            this.credentials = credentials;
            this.items = items;
        }

        /// <summary>
        /// Connect and EndConnection bracket all transactions; a failed item is reported, the
        /// server is reset with RSET and the loop moves on to the next item.
        /// </summary>
        public override void Execute(WorkerStatus status)
        {
            int itemsCount = 0;
            // Starts at 1 so the percentage in SendMessageProc never divides by zero; items of 500
            // and 1499 bytes give 2000, and 1000 uploaded bytes then show 50.
            long totalSize = 1;
            long uploadedBytes = 0;

            // Only a collection reveals its count without enumeration; a bare enumerable keeps
            // itemsCount at 0.
            if (items is ICollection<MailItem> list)
                itemsCount = list.Count;

            try
            {
                Connect(status);
                try
                {
                    status.UpdateStatus(Resources.Protocols.Smtp_base.SendingMessages, "");
                    if (itemsCount != 0)
                        status.ProgressMaximum = 100;

                    // The items are enumerated twice, once for the size total and once for
                    // sending.
                    foreach (var mailItem in items)
                        totalSize += mailItem.Size;

                    foreach (var mailItem in items)
                    {
                        try
                        {
                            SendMessageProc(mailItem, this, status, ref uploadedBytes, totalSize);
                            SentMails?.Invoke(this, new ItemEventArgs<MailItem>(mailItem));
                        }
                        catch (MailExceptions.MailSendException me)
                        {
                            status.ReportException(new MailExceptions.OperationException(string.Format(Resources.Protocols.Smtp_base.CannotSendMessageDetail, me.Message)));
                            // RSET clears the half-finished transaction so the next MAIL FROM
                            // starts clean; if RSET itself is refused, the method returns without
                            // QUIT, though both finally blocks still run.
                            if (!SendCommand("RSET", 250))
                                return;
                        }
                    }

                    status.Progress = status.ProgressMaximum;

                    SendCommand("QUIT", 221);
                    status.UpdateStatus(Resources.Protocols.Smtp_base.DisconnectedCaption, string.Format(Resources.Protocols.Smtp_base.DisconnectedDetail, account.Configuration.AccountName));
                }
                catch (IOException ioe)
                {
                    // Read timeouts arrive here as IOException, so a stalled server surfaces as a
                    // ConnectionException for this account.
                    throw new MailExceptions.ConnectionException(account, string.Format(Resources.Protocols.Smtp_base.SendingMessagesFailed3, ioe.Message));
                }
                finally
                {
                    // Runs even after an early return or an exception, so the socket and streams
                    // are closed on every path.
                    EndConnection();
                }
            }
            finally
            {
                status.Progress = status.ProgressMaximum;
            }
            status.Detail = Resources.Commands.Done;
        }

        public override void AbortExecution()
        {
        }

        /// <summary>
        /// Socket and I/O failures are rethrown as ConnectionException; protocol failures from the
        /// greeting steps propagate with their own types.
        /// </summary>
        private void Connect(WorkerStatus status)
        {
            status.UpdateStatus(Resources.Protocols.Smtp_base.ConnectingCaption, string.Format(Resources.Protocols.Smtp_base.ConnectingDetail, account.Configuration.AccountName));
            status.Progress = 0;
            status.ProgressMaximum = 100;

            try
            {
                server = new TcpClient(account.SMTPConfiguration.Host, account.SMTPConfiguration.Port);
                // Sets the NetworkStream timeout to 30 seconds
                server.ReceiveTimeout = server.SendTimeout = 30000;
                int code;

                // Ssl/Tls connection?
                if (account.SMTPConfiguration.SSL == TlsType.UseTlsOnSpecialPort || account.SMTPConfiguration.SSL == TlsType.UseTlsLegacy)
                {
                    // Implicit TLS: the handshake happens before any SMTP byte is exchanged, and
                    // the certificate is accepted only with no policy errors.
                    var sslNet = new SslStream(server.GetStream(), false, new RemoteCertificateValidationCallback(CertificateValidationCallback));
                    sslNet.AuthenticateAsClient(account.SMTPConfiguration.Host, null, SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls, false);
                    netStream = sslNet;
                }
                else
                {
                    netStream = server.GetStream();
                }

                encoding = new Trivial8BitEncoding();
                // An unbuffered reader reads no bytes past the reply line, so an SslStream layered
                // on the same stream by StartTls still receives the server's handshake bytes.
                rdStream = new UnbufferedTextReader(netStream);
                wrStream = new StreamWriter(netStream) { NewLine = "\r\n" };

                string greetingReply;
                try
                {
                    greetingReply = ReadReply(out code);
                    if (code != 220)
                        throw new MailExceptions.Exception(string.Format(Resources.Protocols.Smtp_base.InvalidServerReply, greetingReply));
                }
                catch (MailExceptions.Exception ex)
                {
                    throw new MailExceptions.ConnectionException(account, string.Format(Resources.Protocols.Smtp_base.ConnectFailedWithReason3, ex.Message));
                }

                SendGreetings();

                // UseTlsAlways calls StartTls even when STARTTLS was not advertised, so StartTls
                // throws; otherwise, without STARTTLS, the reader is replaced by a buffered
                // StreamReader over the plain stream.
                if ((account.SMTPConfiguration.SSL == TlsType.UseTlsIfAvailable && capabilityStartTls) ||
                    account.SMTPConfiguration.SSL == TlsType.UseTlsAlways)
                    StartTls();
                else
                    rdStream = new StreamReader(netStream);

                try
                {
                    if (account.SMTPConfiguration.AccountCredentialsModel != CredentialsModelTypes.Anonymous)
                        Authenticate();
                }
                catch (MailExceptions.AbortedException aex)
                {
                    // An aborted login is only reported on status; Connect then returns normally
                    // and sending goes ahead without authentication.
                    status.UpdateStatus("Auth aborted: ", aex.ToString());
                }

            }
            catch (SocketException sockex)
            {
                throw new MailExceptions.ConnectionException(account, string.Format(Resources.Protocols.Smtp_base.ConnectFailedWithReason3, sockex.Message));
            }
            catch (IOException ioe)
            {
                throw new MailExceptions.ConnectionException(account, string.Format(Resources.Protocols.Smtp_base.ConnectFailedWithReason6, ioe.Message));
            }

            status.UpdateStatus(Resources.Protocols.Smtp_base.ConnectedCaption, string.Format(Resources.Protocols.Smtp_base.ConnectedDetail, account.Configuration.AccountName));
        }

        /// <summary>
        /// Joins a multi-line reply, where every line but the last has '-' after the code, e.g.
        /// "250-hello" then "250 SIZE" gives "hello" and "SIZE" on separate lines, and returns the
        /// code parsed from the last line read.
        /// </summary>
        private string ReadReply(out int resultCode)
        {
            string ln;
            StringBuilder reply = new StringBuilder();

            do
            {
                // Mono starts a blocked socket read over, with the whole timeout, each time the
                // runtime interrupts it (at every garbage collection), so the socket's timeout
                // alone may never end it: the read is waited for with that timeout here.
                Task<string> read = Task.Run(() => rdStream.ReadLine());
                // WaitAny returns -1 when the timeout passes first; the read task keeps running,
                // but an IOException wrapping a TimedOut SocketException is thrown.
                if (Task.WaitAny(new Task[] { read }, server.ReceiveTimeout) < 0)
                {
                    SocketException timedOut = new SocketException((int)SocketError.TimedOut);
                    throw new IOException(timedOut.Message, timedOut);
                }
                ln = read.GetAwaiter().GetResult();
                // End of stream or a line too short to hold a code is not thrown: the reply
                // becomes an explanatory text with code 599, which every caller treats as a
                // failure.
                if (ln == null || ln.Length < 3)
                {
                    resultCode = 599;
                    return Resources.Protocols.Smtp_base.UnexpectedEndOfStream;
                }

                // A bare "250" adds nothing; longer lines drop the three digits and the separator
                // character.
                if (ln.Length > 3)
                    reply.AppendLine(ln.Substring(4));
                // A line whose first three characters are not a number is a protocol error and is
                // thrown as a MailExceptions.Exception.
                if (!int.TryParse(ln.Substring(0, 3), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out resultCode))
                    throw new MailExceptions.Exception(string.Format(Resources.Protocols.Smtp_base.UnexpectedReplyFromTheServer, ln));
            }
            while (ln.Length > 3 && ln[3] == '-');

            return reply.ToString();
        }

        /// <summary>
        /// Closes the socket before the streams layered on it.
        /// </summary>
        private void EndConnection()
        {
            server.Close();
            netStream.Close();
            wrStream.Close();
        }

        /// <summary>
        /// Tries EHLO, then LHLO, then HELO, and records STARTTLS, BURL and AUTH from the first of
        /// them that succeeds; throws AbortedException if none is accepted.
        /// </summary>
        private void SendGreetings()
        {
            string reply;
            int code;
            string helo = null;

            // The local address goes out as a bracketed address literal, with an IPv6: prefix for
            // IPv6, which needs no resolvable host name.
            if (server.Client.LocalEndPoint is IPEndPoint ep)
            {
                if (ep.AddressFamily == AddressFamily.InterNetwork)
                    helo = $"[{ep.Address.ToString()}]";
                else if (ep.AddressFamily == AddressFamily.InterNetworkV6)
                    helo = $"[IPv6:{ep.Address.ToString()}]";
            }
            // Only reached when the local endpoint is neither IPv4 nor IPv6; the DNS host name is
            // tried first, then the machine name.
            if (helo == null)
            {
                try
                {
                    helo = Dns.GetHostName();
                }
                catch (SocketException)
                {
                    helo = Environment.MachineName;
                }
            }

            SendCommand("EHLO " + helo);
            reply = ReadReply(out code);

            // Should have got a "unrecognised command" 502 response, so retry with LHLO (since server may support LMTP).
            if (code >= 500)
            {
                SendCommand("LHLO " + helo);
                reply = ReadReply(out code);
            }

            // Cleared before parsing so a greeting after STARTTLS or a failed EHLO leaves no stale
            // capabilities.
            capabilityStartTls = false;
            capabilityBurl = false;
            supportedAuthSchemes = new string[0];
            if (code >= 200 && code < 300)
            {
                // If streaming LMTP, (rather than incrementally transactional LMTP), 
                // the first line can simply contain a domain.
                TextReader rd = new StringReader(reply);
                // The first line is the server's greeting text, not a capability, so it is
                // skipped.
                rd.ReadLine();
                string line;
                while ((line = rd.ReadLine()) != null)
                {
                    if (line.Length > 5 && line.Substring(0, 5) == "AUTH ")
                        supportedAuthSchemes = line.Substring(5).Split(' ');
                    else if (line == "STARTTLS")
                        capabilityStartTls = true;
                    else if (line == "BURL" || line.StartsWith("BURL "))
                        capabilityBurl = true;
                }
                return;
            }
            else if (code >= 500 && code < 600)
            {
                // Plain HELO is the last fallback; it reports no capabilities, so all flags stay
                // false and authentication later finds no mechanism.
                SendCommand("HELO " + helo);
                reply = ReadReply(out code);
                if (code >= 200 && code < 300)
                    return;
            }
            throw new MailExceptions.AbortedException(Resources.Protocols.Smtp_base.SMTPServerDidnTLikeOur);
        }

        /// <summary>
        /// Must follow SendGreetings, since it relies on capabilityStartTls from the plain-text
        /// EHLO reply.
        /// </summary>
        private void StartTls()
        {
            if (!capabilityStartTls)
                throw new MailExceptions.OperationException(Resources.Protocols.Smtp_base.SMTPServerDoesnTSupport);

            if (SendCommand("STARTTLS", 220))
            {
                SslStream sslNet = new SslStream(netStream, false, new RemoteCertificateValidationCallback(CertificateValidationCallback));
                sslNet.AuthenticateAsClient(account.SMTPConfiguration.Host, null, SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls, false);
                netStream = sslNet;
                // Reader and writer are rebuilt over the encrypted stream; the old ones would keep
                // using the plain stream.
                wrStream = new StreamWriter(netStream) { NewLine = "\r\n" };
                rdStream = new StreamReader(netStream);
            }
            else
                throw new MailExceptions.OperationException(Resources.Protocols.Smtp_base.SMTPSTARTTLSCommandFails);

            // Capabilities are asked for again over TLS, because the server may advertise a
            // different set, AUTH in particular.
            SendGreetings();
        }

        /// <summary>
        /// Picks one SASL mechanism from the advertised list and repeats the AUTH exchange with
        /// dialog-supplied credentials until the server answers 235, the user cancels or a 5xx
        /// reply throws.
        /// </summary>
        private void Authenticate()
        {
            bool ok = false;
            int tryIx = 0;
            string reply;
            int code;
            Sasl.ISaslMechanism mechanism = null;
            Sasl.ISaslClient client = null;
            formLogin formLogin = new formLogin(account.Configuration.AccountName, "SMTP send");

            mechanism = Sasl.SaslFactory.GetMechanism(supportedAuthSchemes);
            if (mechanism == null)
                throw new MailExceptions.AbortedException(Resources.Protocols.Smtp_base.SMTPServerDoesnTSupport2);

            formLogin.UserName = credentials.UserName;
            formLogin.Password = credentials.Password;
            formLogin.SavePassword = credentials.PasswordIsSet;
            while (!ok)
            {
                // The dialog is skipped on the first pass only when a saved password exists; any
                // later pass means the previous attempt failed.
                if (!credentials.PasswordIsSet || tryIx > 0)
                {
                    formLogin.ShowDialog();
                    if (formLogin.DialogResult != DialogResult.OK)
                        throw new MailExceptions.AbortedException(Resources.Protocols.Smtp_base.AuthenticationAborted);
                }

                // The form values are copied back on every pass, so credentials always hold what
                // was last tried; UpdateConfiguration persists them only after a 235.
                credentials.UserName = formLogin.UserName;
                credentials.Password = formLogin.Password;
                credentials.PasswordIsSet = formLogin.SavePassword;
                tryIx++;

                // A fresh client per attempt, so no state from a failed exchange carries over.
                client = mechanism.CreateClient(credentials, "smtp");
                wrStream.Write("AUTH " + mechanism.Name);
                // Mechanisms with an initial response send it on the AUTH line, computed from an
                // empty challenge, saving one round trip.
                if (client.HasInitialResponse)
                    wrStream.Write(" " + Convert.ToBase64String(client.EvaluateChallenge(new byte[0])));
                wrStream.WriteLine();
                wrStream.Flush();

                // Each 334 reply carries a Base64 challenge that is decoded, evaluated and
                // answered on one line; the loop ends on any other code.
                do
                {
                    reply = ReadReply(out code);
                    if (code >= 200 && code < 300) // 2yz  Positive Completion reply
                        break;
                    // 5yz ends authentication at once with a LoginException instead of a new
                    // prompt.
                    if (code >= 500) // 5yz  Permanent Negative Completion reply, eg bad Base64
                        throw new MailExceptions.LoginException(account, string.Format(Resources.Protocols.Smtp_base.TheAuthenticationFailed3, reply));

                    byte[] sr;
                    try
                    {
                        sr = Convert.FromBase64String(reply);
                    }
                    catch (FormatException fex)
                    {
                        throw new MailExceptions.LoginException(account, string.Format(Resources.Protocols.Smtp_base.TheAuthenticationFailed3, fex.Message));
                    }
                    byte[] cr = client.EvaluateChallenge(sr);

                    if (code == 334) // 3yz  Positive Intermediate reply
                    {
                        wrStream.WriteLine(Convert.ToBase64String(cr));
                        wrStream.Flush();
                    }
                }
                while (code == 334);

                // Any code other than 235 leaves ok false, so the next pass shows the login dialog
                // again.
                if (code == 235)
                {
                    ok = true;
                    credentials.UpdateConfiguration();
                }
            }
        }

        /// <summary>
        /// Accepts the server certificate only when it validates without errors.
        /// </summary>
        private static bool CertificateValidationCallback(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Write a command without any reply.
        /// </summary>
        private void SendCommand(string command)
        {
            wrStream.WriteLine(command);
            wrStream.Flush();
            System.Diagnostics.Trace.Write("SMTP C: " + command + "\r\n");
        }

        /// <summary>
        /// Succeeds only if the reply code equals one of successCodes; with none given the result
        /// is always false.
        /// </summary>
        private bool SendCommand(string command, out string reply, params int[] successCodes)
        {
            int resultCode;

            wrStream.WriteLine(command);
            wrStream.Flush();
            System.Diagnostics.Trace.Write("SMTP C: " + command + "\r\n");

            reply = ReadReply(out resultCode);
            return Array.Exists<int>(successCodes, code => resultCode == code);
        }

        /// <summary>
        /// Discards the reply text for callers that need only success or failure.
        /// </summary>
        private bool SendCommand(string command, params int[] successCodes)
        {
            return SendCommand(command, out string _, successCodes);
        }

        /// <summary>
        /// Runs one complete mail transaction for a message; any rejection throws MailSendException
        /// so Execute can send RSET, and uploadedBytes accumulates across messages for overall
        /// progress.
        /// </summary>
        private void SendMessageProc(IMail mail, MailClient.Commands.Command command, WorkerStatus status, ref long uploadedBytes, long totalBytes)
        {
            string reply;

            // To, CC and Bcc all go into the envelope; Bcc addresses appear only in RCPT TO, not
            // in any header written here.
            MailAddress[] recipients = new MailAddress[mail.Envelope.To.Count + mail.Envelope.CC.Count + mail.Envelope.Bcc.Count];
            mail.Envelope.To.CopyTo(recipients, 0);
            mail.Envelope.CC.CopyTo(recipients, mail.Envelope.To.Count);
            mail.Envelope.Bcc.CopyTo(recipients, mail.Envelope.To.Count + mail.Envelope.CC.Count);

            if (!SendCommand(string.Format("MAIL FROM:<{0}>", mail.Envelope.From.Address), out reply, 250))
                throw new MailExceptions.MailSendException(string.Format(Resources.Protocols.Smtp_base.FromFieldAddress0NotAccepted3, mail.Envelope.From.Address, reply));

            // A single rejected recipient fails the whole message, even if other recipients were
            // accepted.
            for (int i = 0; i < recipients.Length; i++)
            {
                if (!SendCommand(string.Format("RCPT TO:<{0}>", recipients[i].Address), out reply, 250))
                    throw new MailExceptions.MailSendException(string.Format(Resources.Protocols.Smtp_base.RecipientAddress0NotAccepted3, recipients[i].Address, reply));
            }

            // With BURL the server fetches the message itself from the item's URL; a refused BURL
            // falls through to an ordinary DATA upload.
            if (this.capabilityBurl)
            {
                if (mail is MailItem imail)
                {
                    Uri url = imail.GetUrl();
                    if (url != null)
                        if (SendCommand(string.Format("BURL {0} LAST", url.ToString()), 250))
                            return;
                }
            }

            if (!SendCommand("DATA", out reply, 354))
                throw new MailExceptions.MailSendException(string.Format(Resources.Protocols.Smtp_base.EmailBodyNotAcceptedWith3, reply));

            // ISO-8859-1 maps every byte 0 to 255 to one character and back, so the message bytes
            // reach the socket unchanged.
            Encoding enc = Encoding.GetEncoding("iso-8859-1");
            using (var reader = new StreamReader(new MailView(mail).Stream, enc))
            {
                string line;

                while ((line = reader.ReadLine()) != null)
                {
                    if (command.IsAborted())
                        throw new MailExceptions.AbortedException("Mail send aborted");

                    // Dot-stuffing: a line starting with '.' gets another '.', so the server
                    // cannot take it for the end-of-data line and removes the extra dot.
                    if (line.StartsWith("."))
                        netStream.WriteByte((byte)'.');
                    byte[] buf = enc.GetBytes(line);
                    // Writes go straight to netStream, bypassing wrStream; this keeps order only
                    // because SendCommand flushes wrStream after every command.
                    netStream.Write(buf, 0, buf.Length);
                    netStream.WriteByte((byte)'\r');
                    netStream.WriteByte((byte)'\n');
                    uploadedBytes += buf.Length + 2;
                    // Clamped to 0 to 100; status is touched only when the whole percentage
                    // changes.
                    int progress = Math.Max(0, Math.Min((int)(((double)uploadedBytes / (double)totalBytes) * 100), 100));
                    if (status.Progress != progress)
                        status.Progress = progress;
                }
            }

            // Every line above ended with CRLF, so the "." line completes CRLF . CRLF.
            if (!SendCommand(".", out reply, 250))
                throw new MailExceptions.MailSendException(string.Format(Resources.Protocols.Smtp_base.EmailBodyNotAcceptedWith6, reply));
        }
    }
}
