using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using MailClient.Accounts;
using MailClient.CalDav;
using MailClient.Commands;
using MailClient.Schedule.Recurrence;
using MailClient.Storage.Application.Event;
using MailClient.Tests.Accounts;
using Folder = MailClient.Storage.Application.Folder;

namespace MailClient.Tests.CalDav
{
	/// <summary>
	/// The test profile (tests/Accounts) and CalDAV accounts in it, made as the program makes
	/// them: a mail account with a CalDAV account bound to it, added to the account manager and
	/// loaded. Each test takes its own radicale user (c1, c2, ...), emptied first.
	/// </summary>
	public sealed class CalDavProfile : IDisposable
	{
		public const int Port = 5232;
		private readonly List<CalDavAccount> accounts = new List<CalDavAccount>();

		public CalDavProfile()
		{
			this.Password = StartServer();
			TestProfile.Open();
		}

		public string Password { get; private set; }

		public static string Host(string user)
		{
			return "http://127.0.0.1:" + Port + "/" + user + "/";
		}

		public RawDav Raw(string user)
		{
			return new RawDav(user, this.Password);
		}

		/// <summary>
		/// Creates and loads the account of a server user, offline.
		/// </summary>
		public CalDavAccount CreateAccount(string user)
		{
			MailAccountConfiguration mailConfiguration = new MailAccountConfiguration(user, user, user + "@localhost", string.Empty,
				user, this.Password, true, true);
			MailAccount mailAccount = (MailAccount)mailConfiguration.Account;

			Type type = typeof(CalDavAccount).Assembly.GetType("MailClient.CalDav.Db.CalDavAccountConfiguration");
			AccountConfiguration configuration = (AccountConfiguration)Activator.CreateInstance(type,
				BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null,
				new object[] { user, string.Empty, string.Empty, false, true, Host(user),
					CredentialsModelTypes.UseBindingAccount, new NotificationSettingCollection() }, null);
			CalDavAccount account = (CalDavAccount)configuration.Account;
			mailConfiguration.AddAccount(account);

			AccountManager.Instance.Add(mailAccount);
			account.Load();
			this.accounts.Add(account);
			return account;
		}

		/// <summary>
		/// Takes the account online and waits until it has read its calendars.
		/// </summary>
		public static void GoOnline(CalDavAccount account, int calendars)
		{
			account.GoOnline();
			if (!WaitFor(() => account.AccountFolder.Subfolders.Count() >= calendars, 60000))
				throw new TimeoutException("the calendars of " + account);
		}

		/// <summary>
		/// Synchronizes a calendar or task folder and waits until it is done.
		/// </summary>
		public static void Synchronize(Folder folder)
		{
			// Not disposed: a synchronization that outlasts the wait still completes (aborted, when
			// the account goes offline) and sets it.
			ManualResetEvent done = new ManualResetEvent(false);
			CompletionEventArgs result = null;
			if ((folder.Type & MailClient.Storage.Application.FolderType.Task) != 0)
				folder.TaskItems.Synchronize(e => { result = e; done.Set(); });
			else
				folder.EventItems.Synchronize(e => { result = e; done.Set(); });
			if (!done.WaitOne(60000)) throw new TimeoutException("synchronization of " + folder.Path);
			if (result.Exception != null) throw new Exception("synchronization failed", result.Exception);
		}

		/// <summary>
		/// The events of a folder in June 2026, where the tests put theirs.
		/// </summary>
		public static List<EventItem> Events(Folder folder)
		{
			EventItemCollection items = folder.EventItems;
			items.Boundaries = new[] { new TimeInterval(new DateTime(2026, 5, 1, 0, 0, 0, DateTimeKind.Utc), new DateTime(2026, 8, 1, 0, 0, 0, DateTimeKind.Utc)) };
			return items.ToList();
		}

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

		/// <summary>
		/// Sends a protocol command of the program through the account's connector, as its
		/// synchronizer does, and returns the response (the commands are internal).
		/// </summary>
		public static object Run(CalDavAccount account, string command, params object[] arguments)
		{
			Assembly assembly = typeof(CalDavAccount).Assembly;
			object instance = Activator.CreateInstance(assembly.GetType("MailClient.CalDav.ProtocolCommands." + command),
				BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, arguments, null);
			object connector = typeof(CalDavAccount).GetProperty("Connector", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(account, null);
			object synchronizer = typeof(CalDavAccount).GetField("synchronizer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(account);
			return connector.GetType().GetMethod("RunCommand").Invoke(connector, new object[] { synchronizer, instance });
		}

		public static T Get<T>(object response, string property)
		{
			return (T)response.GetType().GetProperty(property).GetValue(response, null);
		}

		public static string Ics(string uid, string summary, string component = "VEVENT")
		{
			string times = component == "VEVENT" ? "DTSTART:20260610T100000Z\r\nDTEND:20260610T110000Z\r\n" : "DUE:20260610T100000Z\r\n";
			return "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//tests//EN\r\nBEGIN:" + component + "\r\nUID:" + uid +
				"\r\nDTSTAMP:20260601T000000Z\r\n" + times + "SUMMARY:" + summary + "\r\nEND:" + component + "\r\nEND:VCALENDAR\r\n";
		}

		/// <summary>
		/// Starts the radicale of tests/CalDav/server unless it runs; returns the users' password.
		/// </summary>
		private static string StartServer()
		{
			lock (typeof(CalDavProfile))
			{
				if (!Listening())
				{
					string script = Path.Combine(SourceDirectory(), "server", "start.sh");
					using (Process process = Process.Start(new ProcessStartInfo("bash", "\"" + script + "\"") { UseShellExecute = false }))
					{
						process.WaitForExit();
						if (process.ExitCode != 0)
							throw new InvalidOperationException("tests/CalDav/server/start.sh failed");
					}
				}
				string state = Environment.GetEnvironmentVariable("MAILCLIENT_TEST_CALDAV") ?? "/tmp/mailclient-test-caldav";
				return File.ReadAllText(Path.Combine(state, "password")).Trim();
			}
		}

		private static bool Listening()
		{
			try
			{
				using (TcpClient client = new TcpClient("127.0.0.1", Port))
					return true;
			}
			catch (SocketException)
			{
				return false;
			}
		}

		private static string SourceDirectory([CallerFilePath] string path = null)
		{
			return Path.GetDirectoryName(path);
		}

		public void Dispose()
		{
			foreach (CalDavAccount account in this.accounts)
			{
				account.GoOffline();
			}
		}
	}

	/// <summary>
	/// A small WebDAV client of the tests' own, to see and change what the server holds.
	/// </summary>
	public sealed class RawDav
	{
		private readonly string user;
		private readonly string authorization;

		public RawDav(string user, string password)
		{
			this.user = user;
			this.authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
		}

		public string Url(string path)
		{
			return CalDavProfile.Host(this.user) + path;
		}

		/// <summary>
		/// Sends a request; returns the status, the ETag and the body.
		/// </summary>
		public Tuple<int, string, string> Send(string method, string path, string body = null, string contentType = "text/calendar; charset=utf-8", string depth = null)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(this.Url(path));
			request.Method = method;
			request.Headers["Authorization"] = this.authorization;
			if (depth != null) request.Headers["Depth"] = depth;
			if (body != null)
			{
				byte[] data = Encoding.UTF8.GetBytes(body);
				request.ContentType = contentType;
				request.ContentLength = data.Length;
				using (Stream stream = request.GetRequestStream())
					stream.Write(data, 0, data.Length);
			}
			HttpWebResponse response;
			try
			{
				response = (HttpWebResponse)request.GetResponse();
			}
			catch (WebException e)
			{
				response = e.Response as HttpWebResponse;
				if (response == null) throw;
			}
			using (response)
			using (StreamReader reader = new StreamReader(response.GetResponseStream()))
			{
				return Tuple.Create((int)response.StatusCode, response.Headers["ETag"], reader.ReadToEnd());
			}
		}

		/// <summary>
		/// Deletes all the user's calendars.
		/// </summary>
		public void Clear()
		{
			this.Send("DELETE", "");
		}

		public void MakeCalendar(string path, string displayName, params string[] components)
		{
			string body = "<?xml version=\"1.0\" encoding=\"utf-8\"?><C:mkcalendar xmlns:D=\"DAV:\" xmlns:C=\"urn:ietf:params:xml:ns:caldav\"><D:set><D:prop><D:displayname>" +
				displayName + "</D:displayname>" + (components.Length == 0 ? "" : "<C:supported-calendar-component-set>" +
				string.Concat(components.Select(c => "<C:comp name=\"" + c + "\"/>")) + "</C:supported-calendar-component-set>") +
				"</D:prop></D:set></C:mkcalendar>";
			int status = this.Send("MKCALENDAR", path, body, "text/xml; charset=utf-8").Item1;
			if (status != 201) throw new InvalidOperationException("MKCALENDAR " + path + ": " + status);
		}

		/// <summary>
		/// Writes a resource; returns its ETag.
		/// </summary>
		public string Put(string path, string ics)
		{
			Tuple<int, string, string> result = this.Send("PUT", path, ics);
			if (result.Item1 != 201 && result.Item1 != 204) throw new InvalidOperationException("PUT " + path + ": " + result.Item1);
			return result.Item2;
		}

		/// <summary>
		/// The bodies of the resources of a calendar.
		/// </summary>
		public List<string> Resources(string calendar)
		{
			Tuple<int, string, string> listing = this.Send("PROPFIND", calendar,
				"<?xml version=\"1.0\"?><D:propfind xmlns:D=\"DAV:\"><D:prop><D:getetag/></D:prop></D:propfind>", "text/xml", "1");
			List<string> bodies = new List<string>();
			foreach (System.Text.RegularExpressions.Match match in System.Text.RegularExpressions.Regex.Matches(listing.Item3, "<href>/" + this.user + "/" + calendar + "([^<]+)</href>"))
				bodies.Add(this.Send("GET", calendar + match.Groups[1].Value).Item3);
			return bodies;
		}
	}
}
