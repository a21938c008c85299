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
		public event EventHandler<ItemEventArgs<MailItem>> ReceivedMails;
		public Pop3ReceiveCommand(Pop3Account account, Credentials credentials)
		{
			this.account = account;
			this.credentials = credentials;
		}
		public override void Execute(WorkerStatus status)
		{
			try {
				int num = 0;
				long num2 = 0L;
				long num3 = 0L;
				Dictionary<string, long> dictionary = new Dictionary<string, long>();
				Dictionary<string, string> dictionary2 = new Dictionary<string, string>();
				Dictionary<string, UIDWithReceived> dictionary3 = new Dictionary<string, UIDWithReceived>();
				Connect(status);
				try {
					this.wrStream.WriteLine("LIST");
					this.wrStream.Flush();
					string text = this.ReadLine();
					if (text.Length == 0 || text[0] != '+') {
						throw new OperationException(string.Format(Pop3_base.MessageListingFailedWith3, text));
					}
					while (true) {
						text = this.ReadLine();
						if (text.Length == 0 || text[0] == '.') {
							break;
						}
						int num4 = text.IndexOf(' ');
						long value;
						if (!long.TryParse(text.Substring(num4 + 1), out value)) {
							value = 1L;
						}
						dictionary.Add(text.Substring(0, num4), value);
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
						int num5 = text.IndexOf(' ');
						string text2 = text.Substring(num5 + 1);
						string text3 = text.Substring(0, num5);
						dictionary2.Add(text3, text2);
						if (!dictionary.ContainsKey(text3)) {
							throw new OperationException(string.Format(Pop3_base.MessageListingFailedWith3, text));
						}
					}
					List<UIDWithReceived> list2 = this.account.POP3Configuration.CheckUIDs(new List<string>(dictionary2.Values));
					bool flag = false;
					foreach (string current in dictionary2.Keys) {
						foreach (UIDWithReceived current2 in list2) {
							if (dictionary2[current] == current2.UID) {
								flag = true;
								dictionary3.Add(current, current2);
								break;
							}
						}
						if (!flag) {
							num++;
							num2 += dictionary[current];
						} else {
							flag = false;
						}
					}
					status.UpdateStatus(Pop3_base.DownloadingMessagesCaption, string.Format(Pop3_base.DownloadingMessagesDetail, this.account.Configuration.AccountName));
					status.Progress = 0;
					status.ProgressMaximum = ((num != 0) ? 100 : 0);
					List<MailItem> list3 = new List<MailItem>();
					DateTime now = DateTime.Now;
					foreach (string current3 in dictionary2.Keys) {
						if (IsAborted()) {
							break;
						}
						if (!dictionary3.ContainsKey(current3)) {
							this.wrStream.WriteLine("RETR {0}", new object[]
							{
								current3
							});
							this.wrStream.Flush();
							text = this.ReadLine();
							if (text.Length == 0 || text[0] != '+') {
								throw new OperationException(string.Format(Pop3_base.CanTRetreivePOP3Message3, text));
							}
							MailItem mailItem = new MailItem(this.ReadMail(dictionary[current3], ref num3, num2, status), this.account, MailType.Received, DateTime.UtcNow, dictionary2[current3], null, null);
							list3.Add(mailItem);
							if (DateTime.Now - now > new TimeSpan(0, 0, 0, 0, 1000)) {
								if (this.ReceivedMails != null) {
									this.ReceivedMails(this, new ItemEventArgs<MailItem>(list3));
								}
								list3.Clear();
								now = DateTime.Now;
							}
							try {
								if (this.decideMailDelete(dictionary2[current3])) {
									this.wrStream.WriteLine("DELE {0}", new object[]
									{
										current3
									});
									this.wrStream.Flush();
									text = this.ReadLine();
									if (text.Length == 0 || text[0] != '+') {
										throw new OperationException(string.Format(Pop3_base.CanTDeletePOP3Message3, text));
									}
								}
							} finally {
								if (!this.account.POP3Configuration.CheckUID(dictionary2[current3])) {
									this.account.POP3Configuration.AddUID(dictionary2[current3]);
								}
							}
						} else {
							try {
								if (this.decideMailDelete(dictionary3[current3], true)) {
									this.wrStream.WriteLine("DELE {0}", new object[]
									{
										current3
									});
									this.wrStream.Flush();
									text = this.ReadLine();
									if (text.Length == 0 || text[0] != '+') {
										throw new OperationException(string.Format(Pop3_base.CanTDeletePOP3Message3, text));
									}
								}
							} finally {
								if (!this.account.POP3Configuration.CheckUID(dictionary2[current3])) {
									this.account.POP3Configuration.AddUID(dictionary2[current3]);
								}
							}
						}
					}
					if (list3.Count > 0) {
						if (this.ReceivedMails != null) {
							this.ReceivedMails(this, new ItemEventArgs<MailItem>(list3));
						}
						list3.Clear();
					}
					this.wrStream.WriteLine("QUIT");
					this.wrStream.Flush();
					status.UpdateStatus(Pop3_base.DisconnectedCaption, string.Format(Pop3_base.DisconnectedDetail, this.account.Configuration.AccountName));
				} finally {
					this.EndConnection();
				}
				status.Detail = Resources.Commands.Done;
			} catch (System.Exception ex) {
				if (ex is System.Net.Sockets.SocketException || ex is IOException || ex is AuthenticationException) {
					throw new ConnectionException(this.account, string.Format(Pop3_base.SocketException, this.account.Configuration.AccountName, ex.Message));
				}
				throw;
			} finally {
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
				this.server.ReceiveTimeout = (this.server.SendTimeout = 30000);
				if (this.account.POP3Configuration.SSL == TlsType.UseTlsLegacy || this.account.POP3Configuration.SSL == TlsType.UseTlsOnSpecialPort) {
					SslStream sslStream = new SslStream(this.server.GetStream(), false, new RemoteCertificateValidationCallback(Pop3ReceiveCommand.CertificateValidationCallback));
					sslStream.AuthenticateAsClient(this.account.POP3Configuration.Host, null, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12, false);
					this.netStream = sslStream;
				} else {
					this.netStream = this.server.GetStream();
				}
				this.encoding = new Trivial8BitEncoding();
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
					if (text.Length == 0 || text[0] == '+') {
						SslStream sslStream2 = new SslStream(this.netStream, false, new RemoteCertificateValidationCallback(Pop3ReceiveCommand.CertificateValidationCallback));
						sslStream2.AuthenticateAsClient(this.account.POP3Configuration.Host, null, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12, false);
						this.netStream = sslStream2;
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
		private void Authenticate(Stream NetStream, TextWriter WrStream)
		{
			bool flag = false;
			int num = 0;
			formLogin formLogin = new formLogin(this.account.Configuration.AccountName, Pop3_base.POP3Receive);
			formLogin.UserName = this.credentials.UserName;
			formLogin.Password = this.credentials.Password;
			formLogin.SavePassword = this.credentials.PasswordIsSet;
			while (!flag) {
				if (!this.credentials.PasswordIsSet || num > 0) {
					formLogin.ShowDialog();
					if (formLogin.DialogResult != System.Windows.Forms.DialogResult.OK) {
						throw new AbortedException(Pop3_base.AuthenticationAborted);
					}
				}
				string text = formLogin.UserName;
				string text2 = formLogin.Password;
				num++;
				WrStream.WriteLine("USER {0}", new object[]
				{
					text
				});
				WrStream.Flush();
				string text3 = this.ReadLine();
				if (text3.Length == 0) {
					throw new ConnectionException(this.account, Pop3_base.ProtocolErrorOccured);
				}
				if (text3[0] == '+') {
					WrStream.WriteLine("PASS {0}", new object[]
					{
						text2
					});
					WrStream.Flush();
					text3 = this.ReadLine();
					if (text3.Length == 0) {
						throw new ConnectionException(this.account, Pop3_base.ProtocolErrorOccured);
					}
					if (text3[0] == '+') {
						flag = true;
						if (!this.credentials.PasswordIsSet || num > 1) {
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
			return sslPolicyErrors == SslPolicyErrors.None;
		}
		private IMail ReadMail(long messageSize, ref long downloadedBytes, long totalBytes, WorkerStatus status)
		{
			System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
			long num = downloadedBytes + messageSize;
			string text;
			while (true) {
				if (IsAborted()) {
					throw new AbortedException(Pop3_base.MailReceiveAborted);
				}
				text = this.ReadLine();
				if (text == ".") {
					break;
				}
				if (text.Length > 0 && text[0] == '.') {
					memoryStream.Write(this.encoding.GetBytes(text), 1, this.encoding.GetByteCount(text) - 1);
				} else {
					memoryStream.Write(this.encoding.GetBytes(text), 0, this.encoding.GetByteCount(text));
				}
				memoryStream.WriteByte(13);
				memoryStream.WriteByte(10);
				downloadedBytes = Math.Min(downloadedBytes + (long)text.Length + 2L, num);
				int num2 = Math.Min(Math.Max(0, (int)((double)downloadedBytes / (double)totalBytes * 100.0)), 100);
				if (status.Progress != num2) {
					status.Progress = num2;
				}
			}
			memoryStream.Position = 0L;
			return new MailParser(memoryStream);
		}
		private string ReadLine()
		{
			return this.rdStream.ReadLine() ?? string.Empty;
		}
		private void EndConnection()
		{
			this.netStream.Close();
			this.wrStream.Close();
			this.server.Close();
		}
		private bool decideMailDelete(string uid)
		{
			return this.decideMailDelete(new UIDWithReceived {
				UID = uid,
				Received = DateTime.Now
			}, false);
		}
		private bool decideMailDelete(UIDWithReceived uidwithreceived, bool checkWhetherDeleted)
		{
			if (!this.account.POP3Configuration.LeaveMessagesOnServer) {
				return true;
			}
			TimeSpan timeSpan = DateTime.Now - uidwithreceived.Received;
			if (this.account.POP3Configuration.DeleteMessageInDays > 0 && timeSpan.TotalDays > (double)this.account.POP3Configuration.DeleteMessageInDays) {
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
