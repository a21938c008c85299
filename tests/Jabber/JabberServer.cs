using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using jabber.client;

namespace MailClient.Tests.Jabber
{
	/// <summary>
	/// The test XMPP server on 127.0.0.1 (servers/start.sh): prosody with the domain jabber.test
	/// and the users alice, bob and christine, who share one password made at the first start.
	/// </summary>
	public static class JabberServer
	{
		public const string Host = "127.0.0.1";
		public const int Port = 15222;
		public const string Domain = "jabber.test";

		private static readonly object startLock = new object();

		/// <summary>
		/// Starts the server unless it runs, and returns the users' password.
		/// </summary>
		public static string Start()
		{
			lock (startLock)
			{
				if (!Listening())
				{
					string script = Path.Combine(SourceDirectory(), "servers", "start.sh");
					using (Process process = Process.Start(new ProcessStartInfo("bash", "\"" + script + "\"") { UseShellExecute = false }))
					{
						process.WaitForExit();
						if (process.ExitCode != 0)
							throw new InvalidOperationException("servers/start.sh failed");
					}
				}
				string state = Environment.GetEnvironmentVariable("MAILCLIENT_TEST_XMPP") ?? "/tmp/mailclient-test-xmpp";
				return File.ReadAllText(Path.Combine(state, "password")).Trim();
			}
		}

		private static bool Listening()
		{
			try
			{
				using (TcpClient client = new TcpClient())
				{
					client.Connect(Host, Port);
					return true;
				}
			}
			catch (SocketException)
			{
				return false;
			}
		}

		private static string SourceDirectory([CallerFilePath] string path = "")
		{
			return Path.GetDirectoryName(path);
		}

		/// <summary>
		/// The other side of a chat: a plain client of the user, logged in, with no presence sent.
		/// </summary>
		public static JabberClient Connect(string user, string password)
		{
			JabberClient client = new JabberClient();
			client.Server = Domain;
			client.NetworkHost = Host;
			client.Port = Port;
			client.User = user;
			client.Password = password;
			client.Resource = "peer";
			client.AutoPresence = false;
			using (ManualResetEvent done = new ManualResetEvent(false))
			{
				bedrock.ObjectHandler authenticated = delegate { done.Set(); };
				client.OnAuthenticate += authenticated;
				client.Connect();
				if (!done.WaitOne(15000))
					throw new TimeoutException(user + " did not log in");
				client.OnAuthenticate -= authenticated;
			}
			return client;
		}

		/// <summary>
		/// Waits until the condition holds.
		/// </summary>
		public static bool WaitFor(Func<bool> condition, int seconds = 20)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while (DateTime.Now < end)
			{
				if (condition())
					return true;
				Thread.Sleep(100);
			}
			return condition();
		}
	}
}
