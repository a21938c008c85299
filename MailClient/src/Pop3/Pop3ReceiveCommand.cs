/*
 * Downloads new messages from a POP3 server and decides, message by message, whether to delete
 * them there. Execute calls Connect, which opens the TCP connection, sets up TLS either at once or
 * through STLS, and logs in through Authenticate. It then reads LIST sizes and UIDL identifiers,
 * asks the account configuration which UIDs are already known, retrieves only the unknown ones and
 * hands them out in batches through ReceivedMails. The shared stream, reader and writer fields are
 * used between Connect and EndConnection, and each processed UID is recorded so later runs skip
 * it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using MailClient.Accounts;
using MailClient.Commands;
using MailClient.Mail;
using MailClient.Resources.Protocols;
using MailClient.Storage;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Mail;
using MailClient.Storage.Query;
using MailClient.UI.Forms;
using MailClient.Utils;
using MailExceptions;
namespace MailClient.Pop3
{
	internal class Pop3ReceiveCommand : Command
	{
		private Pop3Account account;
		private Credentials credentials;
		private TcpClient server;
		private Stream netStream;
		private System.Text.Encoding encoding;
		private TextReader rdStream;
		private TextWriter wrStream;
		/// <summary>
		/// Raised with batches of newly retrieved mails, no more than about once a second during
		/// the download, plus once at the end.
		/// </summary>
		public event EventHandler<ItemEventArgs<MailItem>> ReceivedMails;
		public Pop3ReceiveCommand(Pop3Account account, Credentials credentials)
		{
			this.account = account;
			this.credentials = credentials;
		}
		public override void Execute(WorkerStatus status)
		{
			try {
				int newMessageCount = 0;
				long newMessagesSize = 0L;
				long downloadedBytes = 0L;
				Dictionary<string, long> messageSizes = new Dictionary<string, long>();
				Dictionary<string, string> messageUids = new Dictionary<string, string>();
				Dictionary<string, UIDWithReceived> knownMessages = new Dictionary<string, UIDWithReceived>();
				Connect(status);
				try {
					this.wrStream.WriteLine("LIST");
					this.wrStream.Flush();
					string text = this.ReadLine();
					// Positive POP3 replies start with '+'; an empty or negative reply to LIST
					// aborts the run.
					if (text.Length == 0 || text[0] != '+') {
						throw new OperationException(string.Format(Pop3_base.MessageListingFailedWith3, text));
					}
					while (true) {
						text = this.ReadLine();
						// The multi-line listing ends with a line holding only '.'; an empty line,
						// which ReadLine also returns at end of stream, stops it as well.
						if (text.Length == 0 || text[0] == '.') {
							break;
						}
						int spaceIndex = text.IndexOf(' ');
						long value;
						// Each line is "number size", e.g. "3 4512" maps "3" to 4512; a size that
						// cannot be parsed counts as 1 byte.
						if (!long.TryParse(text.Substring(spaceIndex + 1), out value)) {
							value = 1L;
						}
						messageSizes.Add(text.Substring(0, spaceIndex), value);
					}
					this.wrStream.WriteLine("UIDL");
					this.wrStream.Flush();
					text = this.ReadLine();
					if (text.Length == 0 || text[0] != '+') {
						throw new OperationException(string.Format(Pop3_base.MessageListingFailedWith3, text));
					}
					while (true) {
						text = this.ReadLine();
						if (text.Length == 0 || text[0] == '.') {
							break;
						}
						int spaceIndex = text.IndexOf(' ');
						string uid = text.Substring(spaceIndex + 1);
						string messageNumber = text.Substring(0, spaceIndex);
						messageUids.Add(messageNumber, uid);
						// A UIDL number missing from the LIST result is treated as a listing
						// failure, since its size would be unknown.
						if (!messageSizes.ContainsKey(messageNumber)) {
							throw new OperationException(string.Format(Pop3_base.MessageListingFailedWith3, text));
						}
					}
					List<UIDWithReceived> knownUids = this.account.POP3Configuration.CheckUIDs(new List<string>(messageUids.Values));
					bool known = false;
					// Messages whose UID matches a stored one go to knownMessages; the rest are
					// counted and their sizes summed, so progress is measured against the bytes
					// still to download.
					foreach (string messageNumber in messageUids.Keys) {
						foreach (UIDWithReceived knownUid in knownUids) {
							if (messageUids[messageNumber] == knownUid.UID) {
								known = true;
								knownMessages.Add(messageNumber, knownUid);
								break;
							}
						}
						if (!known) {
							newMessageCount++;
							newMessagesSize += messageSizes[messageNumber];
						} else {
							known = false;
						}
					}
					status.UpdateStatus(Pop3_base.DownloadingMessagesCaption, string.Format(Pop3_base.DownloadingMessagesDetail, this.account.Configuration.AccountName));
					status.Progress = 0;
					// Progress is a 0 to 100 percentage, with a maximum of 0 when nothing is new.
					status.ProgressMaximum = ((newMessageCount != 0) ? 100 : 0);
					List<MailItem> receivedBatch = new List<MailItem>();
					DateTime now = DateTime.Now;
					foreach (string messageNumber in messageUids.Keys) {
						// An abort stops before the next message; mails already retrieved are
						// still delivered below, and QUIT is still sent.
						if (IsAborted()) {
							break;
						}
						if (!knownMessages.ContainsKey(messageNumber)) {
							this.wrStream.WriteLine("RETR {0}", new object[]
							{
								messageNumber
							});
							this.wrStream.Flush();
							text = this.ReadLine();
							if (text.Length == 0 || text[0] != '+') {
								throw new OperationException(string.Format(Pop3_base.CanTRetreivePOP3Message3, text));
							}
							// ReadMail advances downloadedBytes across messages, so the percentage
							// covers the whole download; the UIDL identifier is passed along with
							// the mail.
							MailItem mailItem = new MailItem(this.ReadMail(messageSizes[messageNumber], ref downloadedBytes, newMessagesSize, status), this.account, MailType.Received, DateTime.UtcNow, messageUids[messageNumber], null, null);
							receivedBatch.Add(mailItem);
							// A batch is flushed once more than 1000 ms have passed since the last
							// flush, which limits how often handlers run.
							if (DateTime.Now - now > new TimeSpan(0, 0, 0, 0, 1000)) {
								if (this.ReceivedMails != null) {
									this.ReceivedMails(this, new ItemEventArgs<MailItem>(receivedBatch));
								}
								receivedBatch.Clear();
								now = DateTime.Now;
							}
							try {
								if (this.decideMailDelete(messageUids[messageNumber])) {
									this.wrStream.WriteLine("DELE {0}", new object[]
									{
										messageNumber
									});
									this.wrStream.Flush();
									text = this.ReadLine();
									if (text.Length == 0 || text[0] != '+') {
										throw new OperationException(string.Format(Pop3_base.CanTDeletePOP3Message3, text));
									}
								}
							} finally {
								// The UID is recorded even when DELE fails or throws, so the
								// message is not downloaded again on the next run.
								if (!this.account.POP3Configuration.CheckUID(messageUids[messageNumber])) {
									this.account.POP3Configuration.AddUID(messageUids[messageNumber]);
								}
							}
						} else {
							try {
								// Known messages pass true, so the age rule uses their stored
								// receive time and the removed-locally rule can apply.
								if (this.decideMailDelete(knownMessages[messageNumber], true)) {
									this.wrStream.WriteLine("DELE {0}", new object[]
									{
										messageNumber
									});
									this.wrStream.Flush();
									text = this.ReadLine();
									if (text.Length == 0 || text[0] != '+') {
										throw new OperationException(string.Format(Pop3_base.CanTDeletePOP3Message3, text));
									}
								}
							} finally {
								if (!this.account.POP3Configuration.CheckUID(messageUids[messageNumber])) {
									this.account.POP3Configuration.AddUID(messageUids[messageNumber]);
								}
							}
						}
					}
					if (receivedBatch.Count > 0) {
						if (this.ReceivedMails != null) {
							this.ReceivedMails(this, new ItemEventArgs<MailItem>(receivedBatch));
						}
						receivedBatch.Clear();
					}
					// QUIT is sent without reading its reply; the finally below closes the
					// connection either way.
					this.wrStream.WriteLine("QUIT");
					this.wrStream.Flush();
					status.UpdateStatus(Pop3_base.DisconnectedCaption, string.Format(Pop3_base.DisconnectedDetail, this.account.Configuration.AccountName));
				} finally {
					this.EndConnection();
				}
				status.Detail = Resources.Commands.Done;
			} catch (System.Exception ex) {
				// Network, I/O and TLS failures are rethrown as ConnectionException naming the
				// account; other exceptions pass through unchanged.
				if (ex is System.Net.Sockets.SocketException || ex is IOException || ex is AuthenticationException) {
					throw new ConnectionException(this.account, string.Format(Pop3_base.SocketException, this.account.Configuration.AccountName, ex.Message));
				}
				throw;
			} finally {
				// Leaves the bar full whether the run ended normally or by an exception.
				status.Progress = status.ProgressMaximum;
			}
		}
		public override void AbortExecution()
		{
		}
		public void Connect(WorkerStatus status)
		{
			status.UpdateStatus(Pop3_base.ConnectingCaption, string.Format(Pop3_base.ConnectingDetail, this.account.Configuration.AccountName));
			status.Progress = 0;
			status.ProgressMaximum = 100;
			try {
				this.server = new TcpClient(this.account.POP3Configuration.Host, this.account.POP3Configuration.Port);
				// Send and receive time out after 30000 ms, so a silent server ends in an
				// IOException rather than a hang.
				this.server.ReceiveTimeout = (this.server.SendTimeout = 30000);
				// These two modes wrap the stream in TLS before the server greeting; the STLS
				// modes below upgrade after it.
				if (this.account.POP3Configuration.SSL == TlsType.UseTlsLegacy || this.account.POP3Configuration.SSL == TlsType.UseTlsOnSpecialPort) {
					SslStream sslStream = new SslStream(this.server.GetStream(), false, new RemoteCertificateValidationCallback(Pop3ReceiveCommand.CertificateValidationCallback));
					sslStream.AuthenticateAsClient(this.account.POP3Configuration.Host, null, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12, false);
					this.netStream = sslStream;
				} else {
					this.netStream = this.server.GetStream();
				}
				this.encoding = new Trivial8BitEncoding();
				// The greeting and the STLS reply are read with this reader; the 64 KiB
				// StreamReader is created only at the end, over whichever stream is current after
				// any TLS upgrade.
				this.rdStream = new UnbufferedTextReader(this.netStream);
				this.wrStream = new StreamWriter(this.netStream) { NewLine = "\r\n" };
				string text = this.ReadLine();
				if (text.Length == 0 || text[0] != '+') {
					throw new MailExceptions.Exception(Pop3_base.InvalidFirstReply + text);
				}
				if (this.account.POP3Configuration.SSL == TlsType.UseTlsAlways || this.account.POP3Configuration.SSL == TlsType.UseTlsIfAvailable) {
					this.wrStream.WriteLine("STLS");
					this.wrStream.Flush();
					text = this.ReadLine();
					// When STLS is refused, UseTlsAlways fails while UseTlsIfAvailable carries on
					// unencrypted.
					if (text.Length == 0 || text[0] == '+') {
						SslStream startTlsStream = new SslStream(this.netStream, false, new RemoteCertificateValidationCallback(Pop3ReceiveCommand.CertificateValidationCallback));
						startTlsStream.AuthenticateAsClient(this.account.POP3Configuration.Host, null, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12, false);
						this.netStream = startTlsStream;
						// The writer is rebuilt so that later commands go through the TLS stream.
						this.wrStream = new StreamWriter(this.netStream) { NewLine = "\r\n" };
					} else if (this.account.POP3Configuration.SSL == TlsType.UseTlsAlways) {
						throw new MailExceptions.Exception(Pop3_base.CanTOpenTLSSSLSession);
					}
				}
				this.rdStream = new StreamReader(this.netStream, this.encoding, false, 65536);
				this.Authenticate(this.netStream, this.wrStream);
			} catch (IOException ex) {
				throw new ConnectionException(this.account, string.Format(Pop3_base.ConnectFailedWithReason3, ex.Message));
			}
			status.UpdateStatus(Pop3_base.ConnectedCaption, string.Format(Pop3_base.ConnectedDetail, this.account.Configuration.AccountName));
		}
		/// <summary>
		/// Loops over USER and PASS until the server accepts both. The dialog is skipped on the
		/// first attempt when a saved password exists and is shown on every retry; cancelling it
		/// throws AbortedException. A rejected USER or PASS starts the next attempt.
		/// </summary>
		private void Authenticate(Stream NetStream, TextWriter WrStream)
		{
			bool authenticated = false;
			int attempts = 0;
			formLogin formLogin = new formLogin(this.account.Configuration.AccountName, Pop3_base.POP3Receive);
			formLogin.UserName = this.credentials.UserName;
			formLogin.Password = this.credentials.Password;
			formLogin.SavePassword = this.credentials.PasswordIsSet;
			while (!authenticated) {
				if (!this.credentials.PasswordIsSet || attempts > 0) {
					formLogin.ShowDialog();
					if (formLogin.DialogResult != System.Windows.Forms.DialogResult.OK) {
						throw new AbortedException(Pop3_base.AuthenticationAborted);
					}
				}
				string userName = formLogin.UserName;
				string password = formLogin.Password;
				attempts++;
				WrStream.WriteLine("USER {0}", new object[]
				{
					userName
				});
				WrStream.Flush();
				string response = this.ReadLine();
				// An empty reply means the server sent nothing back, which ends the login with a
				// protocol error.
				if (response.Length == 0) {
					throw new ConnectionException(this.account, Pop3_base.ProtocolErrorOccured);
				}
				if (response[0] == '+') {
					WrStream.WriteLine("PASS {0}", new object[]
					{
						password
					});
					WrStream.Flush();
					response = this.ReadLine();
					if (response.Length == 0) {
						throw new ConnectionException(this.account, Pop3_base.ProtocolErrorOccured);
					}
					if (response[0] == '+') {
						authenticated = true;
						// Credentials are saved only when they came from the dialog, because no
						// password was saved or this is a retry, and the user asked to save them.
						if (!this.credentials.PasswordIsSet || attempts > 1) {
							if (formLogin.SavePassword) {
								this.credentials.UserName = formLogin.UserName;
								this.credentials.Password = formLogin.Password;
								this.credentials.PasswordIsSet = true;
								this.credentials.UpdateConfiguration();
							}
						}
					}
				}
			}
		}
		private static bool CertificateValidationCallback(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			// Only certificates without any policy error are accepted.
			return sslPolicyErrors == SslPolicyErrors.None;
		}
		/// <summary>
		/// Reads one RETR response up to the terminating "." line into memory with CRLF line
		/// endings and returns it parsed.
		/// </summary>
		private IMail ReadMail(long messageSize, ref long downloadedBytes, long totalBytes, WorkerStatus status)
		{
			System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
			long messageEnd = downloadedBytes + messageSize;
			string text;
			while (true) {
				if (IsAborted()) {
					throw new AbortedException(Pop3_base.MailReceiveAborted);
				}
				text = this.ReadLine();
				if (text == ".") {
					break;
				}
				// Dot-stuffed lines lose their leading '.', so "..x" is stored as ".x".
				if (text.Length > 0 && text[0] == '.') {
					memoryStream.Write(this.encoding.GetBytes(text), 1, this.encoding.GetByteCount(text) - 1);
				} else {
					memoryStream.Write(this.encoding.GetBytes(text), 0, this.encoding.GetByteCount(text));
				}
				memoryStream.WriteByte(13);
				memoryStream.WriteByte(10);
				// Progress counts characters plus CRLF and is capped at this message's LIST size;
				// e.g. with 2000 new bytes in total and 500 downloaded, progress is 25.
				downloadedBytes = Math.Min(downloadedBytes + text.Length + 2L, messageEnd);
				int progress = Math.Min(Math.Max(0, (int)((double)downloadedBytes / (double)totalBytes * 100.0)), 100);
				if (status.Progress != progress) {
					status.Progress = progress;
				}
			}
			memoryStream.Position = 0L;
			return new MailParser(memoryStream);
		}
		private string ReadLine()
		{
			// End of stream yields an empty string, so callers check the length rather than null.
			return this.rdStream.ReadLine() ?? string.Empty;
		}
		private void EndConnection()
		{
			this.netStream.Close();
			this.wrStream.Close();
			this.server.Close();
		}
		/// <summary>
		/// Newly retrieved mails are judged as received just now, so the age rule cannot fire for
		/// them, and they are deleted only when messages are not left on the server.
		/// </summary>
		private bool decideMailDelete(string uid)
		{
			return this.decideMailDelete(new UIDWithReceived {
				UID = uid,
				Received = DateTime.Now
			}, false);
		}
		/// <summary>
		/// Rules in order: delete everything when messages are not left on the server; delete when
		/// older than DeleteMessageInDays (0 turns this off), e.g. 7 days with a message received 8
		/// days ago; delete when RemoveWhenDeleted is set, a binding mail account exists and no
		/// local mail item has this UID as uniqueId.
		/// </summary>
		private bool decideMailDelete(UIDWithReceived uidwithreceived, bool checkWhetherDeleted)
		{
			if (!this.account.POP3Configuration.LeaveMessagesOnServer) {
				return true;
			}
			TimeSpan timeSpan = DateTime.Now - uidwithreceived.Received;
			if (this.account.POP3Configuration.DeleteMessageInDays > 0 && timeSpan.TotalDays > this.account.POP3Configuration.DeleteMessageInDays) {
				return true;
			}
			if (checkWhetherDeleted && this.account.POP3Configuration.RemoveWhenDeleted && Utils.Accounts.GetBindingMailAccount(this.account) != null) {
				QueryDefinition definition = new QueryDefinition(new FieldQuery("uniqueId", uidwithreceived.UID));
				MailItemCollection mailItems = Folder.AllItems.CreateFilteredFolder(definition).MailItems;
				if (mailItems.Count == 0) {
					return true;
				}
			}
			return false;
		}
	}
}
