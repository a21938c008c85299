using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using MailClient.Accounts;
using MailClient.Commands;
using MailClient.Imap;
using MailClient.Tests.Accounts;
using Folder = MailClient.Storage.Application.Folder;

namespace MailClient.Tests.Imap
{
	/// <summary>
	/// The test profile (tests/Accounts) and IMAP accounts in it, made as the program makes them: a
	/// mail account with an IMAP account bound to it, added to the account manager and loaded.
	/// Each test takes its own server user (i1, i2, ...), so the tests share the dovecot of
	/// tests/Accounts/servers without seeing each other's mail.
	/// </summary>
	public sealed class ImapProfile : IDisposable
	{
		private readonly List<ImapAccount> accounts = new List<ImapAccount>();

		public ImapProfile()
		{
			this.Password = TestServers.Start();
			TestProfile.Open();
		}

		public string Password { get; private set; }

		/// <summary>
		/// Creates and loads an account of a server user (emptied first) at the port, offline.
		/// </summary>
		public ImapAccount CreateAccount(string user, int port = TestServers.ImapPort)
		{
			using (RawImap raw = new RawImap(TestServers.ImapPort, user, this.Password))
			{
				raw.Clear();
			}

			MailAccountConfiguration mailConfiguration = new MailAccountConfiguration(user, user, user + "@localhost", string.Empty,
				user, this.Password, true, true);
			MailAccount mailAccount = (MailAccount)mailConfiguration.Account;

			Type type = typeof(ImapAccount).Assembly.GetType("MailClient.Imap.Db.ImapAccountConfiguration");
			AccountConfiguration imapConfiguration = (AccountConfiguration)Activator.CreateInstance(type,
				BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null,
				new object[] { user, string.Empty, string.Empty, false, true, "127.0.0.1", port, TlsType.NoTls,
					CredentialsModelTypes.UseBindingAccount, new NotificationSettingCollection() }, null);
			ImapAccount account = (ImapAccount)imapConfiguration.Account;
			mailConfiguration.AddAccount(account);

			AccountManager.Instance.Add(mailAccount);
			account.Load();
			this.accounts.Add(account);
			return account;
		}

		/// <summary>
		/// Synchronizes a folder and waits until it is done; what was queued before is done too.
		/// </summary>
		public static void Synchronize(Folder folder)
		{
			using (ManualResetEvent done = new ManualResetEvent(false))
			{
				CompletionEventArgs result = null;
				folder.MailItems.Synchronize(e => { result = e; done.Set(); });
				if (!done.WaitOne(60000)) throw new TimeoutException("synchronization of " + folder.Path);
				if (result.Exception != null) throw new Exception("synchronization failed", result.Exception);
			}
		}

		/// <summary>
		/// Waits until a condition holds, up to the timeout.
		/// </summary>
		public static bool WaitFor(Func<bool> condition, int milliseconds)
		{
			DateTime end = DateTime.UtcNow.AddMilliseconds(milliseconds);
			while (!condition())
			{
				if (DateTime.UtcNow > end) return false;
				Thread.Sleep(200);
			}
			return true;
		}

		public void Dispose()
		{
			foreach (ImapAccount account in this.accounts)
			{
				account.GoOffline();
			}
		}
	}

	/// <summary>
	/// A small IMAP client of the tests' own, to see and change what the server holds.
	/// </summary>
	public sealed class RawImap : IDisposable
	{
		private readonly TcpClient client;
		private readonly Stream stream;
		private int tag;

		public RawImap(int port, string user, string password)
		{
			this.client = new TcpClient("127.0.0.1", port);
			this.stream = this.client.GetStream();
			this.ReadLine();
			this.Run("LOGIN " + Quote(user) + " " + Quote(password));
		}

		/// <summary>
		/// Runs a command that must succeed; returns its untagged lines, literals inlined.
		/// </summary>
		public List<string> Run(string command)
		{
			string t = "T" + (this.tag++).ToString(CultureInfo.InvariantCulture);
			this.Write(t + " " + command + "\r\n");
			List<string> lines = new List<string>();
			while (true)
			{
				string line = this.ReadLine();
				if (line.StartsWith(t + " ", StringComparison.Ordinal))
				{
					if (!line.StartsWith(t + " OK", StringComparison.Ordinal)) throw new InvalidOperationException(command + ": " + line);
					return lines;
				}
				lines.Add(line);
			}
		}

		public void Append(string mailbox, string message, string flags)
		{
			byte[] data = Encoding.UTF8.GetBytes(message.Replace("\r\n", "\n").Replace("\n", "\r\n"));
			string t = "T" + (this.tag++).ToString(CultureInfo.InvariantCulture);
			this.Write(t + " APPEND " + Quote(mailbox) + " (" + flags + ") {" + data.Length + "}\r\n");
			this.ReadLine();
			this.stream.Write(data, 0, data.Length);
			this.Write("\r\n");
			string line;
			while (!(line = this.ReadLine()).StartsWith(t + " ", StringComparison.Ordinal)) { }
			if (!line.StartsWith(t + " OK", StringComparison.Ordinal)) throw new InvalidOperationException("APPEND: " + line);
		}

		/// <summary>
		/// The names of the server's folders.
		/// </summary>
		public List<string> Mailboxes()
		{
			List<string> names = new List<string>();
			foreach (string line in this.Run("LIST \"\" \"*\""))
			{
				Match match = Regex.Match(line, "^\\* LIST \\([^)]*\\) \\S+ \"?(.*?)\"?$");
				if (match.Success) names.Add(match.Groups[1].Value);
			}
			return names;
		}

		/// <summary>
		/// The flags of each message of a folder, by UID.
		/// </summary>
		public SortedDictionary<uint, string> Messages(string mailbox)
		{
			SortedDictionary<uint, string> messages = new SortedDictionary<uint, string>();
			this.Run("SELECT " + Quote(mailbox));
			foreach (string line in this.Run("UID FETCH 1:* (UID FLAGS)"))
			{
				Match match = Regex.Match(line, "UID (\\d+) FLAGS \\(([^)]*)\\)");
				if (match.Success)
					messages[uint.Parse(match.Groups[1].Value)] = match.Groups[2].Value;
			}
			this.Run("UNSELECT");
			return messages;
		}

		/// <summary>
		/// Deletes every folder but INBOX and every message, leaving the special folders empty.
		/// </summary>
		public void Clear()
		{
			List<string> names = this.Mailboxes();
			names.Sort((a, b) => b.Length - a.Length);
			foreach (string name in names)
			{
				if (name == "INBOX" || name == "Drafts" || name == "Sent" || name == "Trash" || name == "Junk")
				{
					this.Run("SELECT " + Quote(name));
					this.Run("UID STORE 1:* +FLAGS.SILENT (\\Deleted)");
					this.Run("CLOSE");
				}
				else
				{
					this.Run("DELETE " + Quote(name));
				}
			}
		}

		public static string Quote(string value)
		{
			return "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
		}

		private void Write(string text)
		{
			byte[] data = Encoding.UTF8.GetBytes(text);
			this.stream.Write(data, 0, data.Length);
			this.stream.Flush();
		}

		private string ReadLine()
		{
			MemoryStream line = new MemoryStream();
			int b;
			while ((b = this.stream.ReadByte()) != -1)
			{
				if (b == '\n') break;
				if (b != '\r') line.WriteByte((byte)b);
			}
			string text = Encoding.UTF8.GetString(line.ToArray());
			Match literal = Regex.Match(text, "\\{(\\d+)\\}$");
			if (literal.Success)
			{
				byte[] data = new byte[int.Parse(literal.Groups[1].Value)];
				int read = 0;
				while (read < data.Length) read += this.stream.Read(data, read, data.Length - read);
				text = text.Substring(0, literal.Index) + Quote(Encoding.UTF8.GetString(data)) + this.ReadLine();
			}
			return text;
		}

		public void Dispose()
		{
			try
			{
				this.Run("LOGOUT");
			}
			catch (Exception) { }
			this.client.Close();
		}
	}

	/// <summary>
	/// Stands between the client and dovecot on 127.0.0.1 and makes the server look like one
	/// without IDLE and UIDPLUS: those capabilities and the APPENDUID/COPYUID codes are taken out
	/// of what the server says. It keeps the commands the client sent.
	/// </summary>
	public sealed class BareServerProxy : IDisposable
	{
		private readonly TcpListener listener;
		private readonly int serverPort;
		private readonly List<string> commands = new List<string>();

		public BareServerProxy(int serverPort)
		{
			this.serverPort = serverPort;
			this.listener = new TcpListener(IPAddress.Loopback, 0);
			this.listener.Start();
			new Thread(this.Accept) { IsBackground = true }.Start();
		}

		public int Port
		{
			get { return ((IPEndPoint)this.listener.LocalEndpoint).Port; }
		}

		public List<string> Commands
		{
			get { lock (this.commands) return new List<string>(this.commands); }
		}

		private void Accept()
		{
			try
			{
				while (true)
				{
					TcpClient client = this.listener.AcceptTcpClient();
					TcpClient server = new TcpClient("127.0.0.1", this.serverPort);
					new Thread(() => this.Pump(client.GetStream(), server.GetStream(), false)) { IsBackground = true }.Start();
					new Thread(() => this.Pump(server.GetStream(), client.GetStream(), true)) { IsBackground = true }.Start();
				}
			}
			catch (Exception) { }
		}

		private void Pump(Stream from, Stream to, bool fromServer)
		{
			try
			{
				MemoryStream line = new MemoryStream();
				int b;
				while ((b = from.ReadByte()) != -1)
				{
					line.WriteByte((byte)b);
					if (b != '\n') continue;

					byte[] data = line.ToArray();
					line.SetLength(0);
					string text = Encoding.UTF8.GetString(data);
					if (fromServer)
					{
						if (text.Contains("CAPABILITY"))
						{
							text = text.Replace(" IDLE", "").Replace(" UIDPLUS", "").Replace(" MOVE", "");
						}
						text = Regex.Replace(text, "\\[(APPENDUID|COPYUID) [^\\]]*\\] ", "");
						data = Encoding.UTF8.GetBytes(text);
					}
					else
					{
						lock (this.commands) this.commands.Add(text.TrimEnd());
					}
					to.Write(data, 0, data.Length);
					to.Flush();
				}
			}
			catch (Exception) { }
			try { to.Close(); } catch (Exception) { }
		}

		public void Dispose()
		{
			this.listener.Stop();
		}
	}
}
