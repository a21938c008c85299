using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;

namespace MailClient.Tests.Accounts
{
	/// <summary>
	/// The test mail servers on 127.0.0.1 (servers/start.sh): dovecot for POP3 and IMAP, an
	/// aiosmtpd sink for SMTP. Users u1..u6 share one password made at their first start.
	/// </summary>
	public static class TestServers
	{
		public const int Pop3Port = 11110;
		public const int ImapPort = 11143;
		public const int SmtpPort = 11025;

		private static readonly object startLock = new object();

		public static string State
		{
			get { return Environment.GetEnvironmentVariable("MAILCLIENT_TEST_SERVERS") ?? "/tmp/mailclient-test-servers"; }
		}

		/// <summary>
		/// Starts the servers unless they run, and returns the users' password.
		/// </summary>
		public static string Start()
		{
			lock (startLock)
			{
				if (!Listening(Pop3Port) || !Listening(ImapPort) || !Listening(SmtpPort))
				{
					string script = Path.Combine(SourceDirectory(), "servers", "start.sh");
					using (Process process = Process.Start(new ProcessStartInfo("bash", "\"" + script + "\"") { UseShellExecute = false }))
					{
						process.WaitForExit();
						if (process.ExitCode != 0)
							throw new InvalidOperationException("servers/start.sh failed");
					}
				}
				return File.ReadAllText(Path.Combine(State, "password")).Trim();
			}
		}

		/// <summary>
		/// The Maildir of a user, emptied.
		/// </summary>
		public static string EmptyMaildir(string user)
		{
			string maildir = Path.Combine(State, "mail", user);
			foreach (string sub in new[] { "new", "cur" })
			{
				foreach (string file in Directory.GetFiles(Path.Combine(maildir, sub)))
					File.Delete(file);
			}
			foreach (string file in Directory.GetFiles(maildir, "dovecot*"))
				File.Delete(file);
			return maildir;
		}

		/// <summary>
		/// Delivers a message into the user's Maildir, as a local delivery agent would.
		/// </summary>
		public static void Deliver(string user, string name, string message)
		{
			string maildir = Path.Combine(State, "mail", user);
			File.WriteAllText(Path.Combine(maildir, "tmp", name), message.Replace("\r\n", "\n"));
			File.Move(Path.Combine(maildir, "tmp", name), Path.Combine(maildir, "new", name));
		}

		/// <summary>
		/// Number of messages the user has on the server (new and seen).
		/// </summary>
		public static int MessagesOnServer(string user)
		{
			string maildir = Path.Combine(State, "mail", user);
			return Directory.GetFiles(Path.Combine(maildir, "new")).Length + Directory.GetFiles(Path.Combine(maildir, "cur")).Length;
		}

		private static bool Listening(int port)
		{
			try
			{
				using (TcpClient client = new TcpClient("127.0.0.1", port))
					return true;
			}
			catch (SocketException)
			{
				return false;
			}
		}

		private static string SourceDirectory([System.Runtime.CompilerServices.CallerFilePath] string path = null)
		{
			return Path.GetDirectoryName(path);
		}
	}
}
