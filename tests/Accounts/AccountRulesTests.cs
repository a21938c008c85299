/*
 * Tests account set-up from a providers file, autodiscover's handling of credentials, and the POP3
 * record of downloaded message UIDs. The two providers-file tests overwrite providers.xml beside
 * the program while holding ProvidersFile, then restore or delete it. The fallback test passes
 * protocol entries straight to XmlProvider.TryCreateAccount. The autodiscover test calls a private
 * method by reflection against a local HTTP listener that records each Authorization header. The
 * UID test runs in a fresh profile through ProfileDomain.Run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using MailClient.Accounts;
using MailClient.Accounts.AutoDiscover;
using MailClient.Imap;
using MailClient.Mail;
using MailClient.Pop3;
using MailClient.Smtp;
using MailClient.Tests.Storage;
using Xunit;

namespace MailClient.Tests.Accounts
{
	/// <summary>
	/// What account set-up and POP3 rest on: the providers file and the settings it gives, the
	/// record of downloaded POP3 messages.
	/// </summary>
	public class AccountRulesTests
	{
		/// <summary>
		/// Held while a test has its providers file beside the program.
		/// </summary>
		internal static readonly object ProvidersFile = new object();

		/// <summary>
		/// One provider for the domain isp.test, with a note and with POP3 on port 11110 and SMTP
		/// on port 11025 at the loopback address, both with SSL off. The first test reads each of
		/// these values back from the created account.
		/// </summary>
		internal const string Providers =
			"<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
			"<Services xmlns=\"http://zaltavik.com/ns/autodiscover/2009\">\n" +
			"  <Provider>\n" +
			"    <Name>Test ISP</Name>\n" +
			"    <Match><Domain>isp.test</Domain></Match>\n" +
			"    <Notes><Note>Log in with your address.</Note></Notes>\n" +
			"    <Account>\n" +
			"      <Protocol xmlns=\"http://schemas.microsoft.com/exchange/autodiscover/outlook/responseschema/2006a\">\n" +
			"        <Type>POP3</Type><Server>127.0.0.1</Server><Port>11110</Port><SSL>off</SSL>\n" +
			"      </Protocol>\n" +
			"      <Protocol xmlns=\"http://schemas.microsoft.com/exchange/autodiscover/outlook/responseschema/2006a\">\n" +
			"        <Type>SMTP</Type><Server>127.0.0.1</Server><Port>11025</Port><SSL>off</SSL>\n" +
			"      </Protocol>\n" +
			"    </Account>\n" +
			"  </Provider>\n" +
			"</Services>\n";

		[Fact]
		public void TheProvidersFileTurnsAnAddressIntoAccountSettings()
		{
			string file = Path.Combine(Application.StartupPath, "providers.xml");
			// The file lives in Application.StartupPath and is shared by every test that writes
			// it, so the lock is taken before the original text is read and is held until that
			// text is back.
			System.Threading.Monitor.Enter(ProvidersFile);
			// Null here means no file existed before, so the finally block deletes the file
			// instead of rewriting it.
			string shipped = File.Exists(file) ? File.ReadAllText(file) : null;
			File.WriteAllText(file, Providers);
			try
			{
				IBindingAccount identity;
				string note;
				Assert.Equal(AutoDiscoverStatus.OK, new XmlProviderServices().TryCreateAccount(
					new MailAddress("Jane Doe", "jane@isp.test"), new NetworkCredential("jane", "secret"), out identity, out note));
				Assert.Equal("Log in with your address.", note);

				MailAccount account = Assert.IsType<MailAccount>(identity);
				Assert.Equal("Jane Doe", account.MailConfiguration.PersonName);
				Assert.Equal("jane@isp.test", account.MailConfiguration.EmailAddress.Address);
				Assert.Equal("jane", account.Configuration.Username);
				Assert.True(account.Configuration.PasswordIsSet);
				IPop3AccountConfiguration pop3 = ((Pop3Account)account.MailConfiguration.PrimaryReceiveAccount).POP3Configuration;
				Assert.Equal("127.0.0.1", pop3.Host);
				Assert.Equal(11110, pop3.Port);
				Assert.Equal(TlsType.NoTls, pop3.SSL);
				// Neither protocol entry gives a login of its own, and both are expected to use
				// the binding account's credentials.
				Assert.Equal(CredentialsModelTypes.UseBindingAccount, pop3.AccountCredentialsModel);
				ISmtpAccountConfiguration smtp = ((SmtpAccount)account.MailConfiguration.PrimarySendAccount).SMTPConfiguration;
				Assert.Equal(11025, smtp.Port);
				Assert.Equal(CredentialsModelTypes.UseBindingAccount, smtp.AccountCredentialsModel);

				// A subdomain of a listed domain does not match, and a null credential is
				// accepted.
				Assert.Equal(AutoDiscoverStatus.NotFound, new XmlProviderServices().TryCreateAccount(
					new MailAddress("jane@sub.isp.test"), null, out identity, out note));
				Assert.Null(identity);

				// A file without providers, as shipped.
				File.WriteAllText(file, "<Services xmlns=\"http://zaltavik.com/ns/autodiscover/2009\">\n</Services>\n");
				// A file with a Services root but no Provider element gives NotFound rather than
				// an error.
				Assert.Equal(AutoDiscoverStatus.NotFound, new XmlProviderServices().TryCreateAccount(
					new MailAddress("jane@isp.test"), null, out identity, out note));
			}
			finally
			{
				if (shipped == null)
					File.Delete(file);
				else
					File.WriteAllText(file, shipped);
				System.Threading.Monitor.Exit(ProvidersFile);
			}
		}

		[Fact]
		public void AProvidersFileOfAnotherKindFindsNoProvider()
		{
			string file = Path.Combine(Application.StartupPath, "providers.xml");
			System.Threading.Monitor.Enter(ProvidersFile);
			string shipped = File.Exists(file) ? File.ReadAllText(file) : null;
			// The root element is Providers instead of Services; the lookup is expected to find
			// nothing and to return NotFound.
			File.WriteAllText(file, "<Providers xmlns=\"http://zaltavik.com/ns/autodiscover/2009\">\n</Providers>\n");
			try
			{
				IBindingAccount identity;
				string note;
				Assert.Equal(AutoDiscoverStatus.NotFound, new XmlProviderServices().TryCreateAccount(
					new MailAddress("jane@isp.test"), null, out identity, out note));
				Assert.Null(identity);
			}
			finally
			{
				if (shipped == null)
					File.Delete(file);
				else
					File.WriteAllText(file, shipped);
				System.Threading.Monitor.Exit(ProvidersFile);
			}
		}

		[Fact]
		public void ProtocolSettingsFallBackToTheDefaultPortsAndEncryption()
		{
			IBindingAccount identity;
			// The lowercase "pop3" shows that Type is matched regardless of case. The SMTP entry
			// sets Encryption to TLS, SSL to on and AuthRequired to off.
			XmlProvider.ProtocolXml[] protocols =
			{
				new XmlProvider.ProtocolXml { Type = "pop3", Server = "pop.isp.test", LoginName = "login" },
				new XmlProvider.ProtocolXml { Type = "IMAP", Server = "imap.isp.test", SSL = "off" },
				new XmlProvider.ProtocolXml { Type = "SMTP", Server = "smtp.isp.test", Encryption = "TLS", SSL = "on", AuthRequired = "off" },
			};
			Assert.Equal(AutoDiscoverStatus.OK, XmlProvider.TryCreateAccount(null, protocols, new MailAddress("Jo", "jo@isp.test"), null, out identity));

			MailAccount account = (MailAccount)identity;
			Assert.Equal("Jo", account.MailConfiguration.PersonName);
			// LoginName becomes the username. With a null credential, no password is set.
			Assert.Equal("login", account.Configuration.Username);
			Assert.False(account.Configuration.PasswordIsSet);
			IPop3AccountConfiguration pop3 = ((Pop3Account)account.MailConfiguration.PrimaryReceiveAccount).POP3Configuration;
			// With no port and no SSL given, POP3 falls back to 995 with TLS on its special port.
			Assert.Equal(995, pop3.Port);
			Assert.Equal(TlsType.UseTlsOnSpecialPort, pop3.SSL);
			ISmtpAccountConfiguration smtp = ((SmtpAccount)account.MailConfiguration.PrimarySendAccount).SMTPConfiguration;
			// SMTP gets port 25 and always uses TLS. AuthRequired off turns into anonymous
			// sending.
			Assert.Equal(25, smtp.Port);
			Assert.Equal(TlsType.UseTlsAlways, smtp.SSL);
			Assert.Equal(CredentialsModelTypes.Anonymous, smtp.AccountCredentialsModel);

			// Without a POP3 entry, the IMAP entry becomes the synchronizable account. SSL off
			// gives port 143 and no TLS.
			Assert.Equal(AutoDiscoverStatus.OK, XmlProvider.TryCreateAccount(null, new[] { protocols[1], protocols[2] },
				new MailAddress("jo@isp.test"), null, out identity));
			IImapAccountConfiguration imap = ((ImapAccount)((MailAccount)identity).MailConfiguration.PrimarySynchronizableAccount).IMAPConfiguration;
			Assert.Equal(143, imap.Port);
			Assert.Equal(TlsType.NoTls, imap.SSL);

			// SMTP alone gives NotSupported, because there is no protocol to receive with.
			Assert.Equal(AutoDiscoverStatus.NotSupported, XmlProvider.TryCreateAccount(null, new[] { protocols[2] },
				new MailAddress("jo@isp.test"), null, out identity));
		}

		[Fact]
		public void AutodiscoverGivesTheCredentialsOnlyToAHostOfTheAddressDomain()
		{
			// Port 0 lets the system pick a free port. The probe is stopped so that HttpListener
			// can bind that port number.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			List<string> authorizations = new List<string>();
			using (HttpListener listener = new HttpListener())
			{
				listener.Prefixes.Add("http://*:" + port + "/");
				listener.Start();
				// The loop ends when GetContext throws, which happens once the listener is
				// disposed at the end of the using block.
				Thread server = new Thread(delegate()
				{
					while (true)
					{
						HttpListenerContext context;
						try { context = listener.GetContext(); }
						catch (Exception) { return; }
						lock (authorizations)
							authorizations.Add(context.Request.Headers["Authorization"]);
						// Every request gets a 401 with a Basic challenge, so a client that holds
						// credentials may retry with them.
						context.Response.StatusCode = 401;
						context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"mail\"");
						context.Response.Close();
					}
				});
				server.IsBackground = true;
				server.Start();

				// The method is private and static. It takes an address, a credential, a URL and a
				// fourth argument, which is passed here as null.
				MethodInfo discover = typeof(XmlProviderAutodiscover).GetMethod("TryDiscoverUrl", BindingFlags.NonPublic | BindingFlags.Static);
				object[] foreign = { new MailAddress("jane@isp.test"), new NetworkCredential("jane", "secret"), new Uri("http://localhost:" + port + "/autodiscover/autodiscover.xml"), null };
				// The address domain isp.test differs from the host localhost, so exactly one
				// request arrives and it has no Authorization header.
				Assert.Equal(AutoDiscoverStatus.Unauthorized, discover.Invoke(null, foreign));
				lock (authorizations)
					Assert.Equal(new string[] { null }, authorizations);
				// Here the address domain matches the host, so the challenge is answered with
				// credentials. The result is still Unauthorized because the server never accepts
				// them.
				object[] own = { new MailAddress("jane@localhost"), foreign[1], foreign[2], null };
				Assert.Equal(AutoDiscoverStatus.Unauthorized, discover.Invoke(null, own));
			}
			// This check runs after the listener is disposed. Its value is Basic followed by the
			// Base64 of "user:password".
			lock (authorizations)
				Assert.Contains("Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("jane:secret")), authorizations);
		}

		[Fact]
		public void Pop3RemembersTheUidsItDownloadedForEachAccountApart()
		{
			// A new profile keeps the accounts and UID records created here apart from those of
			// other tests.
			ProfileDomain.Run(ProfileDomain.NewProfile(), RecordUids);
		}

		private static void RecordUids()
		{
			XmlProvider.ProtocolXml[] protocols = { new XmlProvider.ProtocolXml { Type = "POP3", Server = "127.0.0.1", SSL = "off" } };
			IPop3AccountConfiguration[] configurations = new IPop3AccountConfiguration[2];
			for (int i = 0; i < 2; i++)
			{
				IBindingAccount identity;
				// The two accounts share a server and differ only by address, so any overlap in
				// their UID records would show in the checks below.
				XmlProvider.TryCreateAccount(null, protocols, new MailAddress("uid" + i + "@isp.test"), null, out identity);
				AccountManager.Instance.Add(identity);
				configurations[i] = ((Pop3Account)((MailAccount)identity).MailConfiguration.PrimaryReceiveAccount).POP3Configuration;
			}

			// A one-second margin on each side bounds the Received time stamped by AddUID.
			DateTime before = DateTime.Now.AddSeconds(-1);
			configurations[0].AddUID("00000001000000aa");
			configurations[1].AddUID("00000002000000aa");

			// Of three candidates, only the UID that this account added is reported. The other
			// account's UID and the unknown one are left out.
			List<UIDWithReceived> known = configurations[0].CheckUIDs(new List<string> { "00000001000000aa", "00000002000000aa", "00000003000000aa" });
			UIDWithReceived uid = Assert.Single(known);
			Assert.Equal("00000001000000aa", uid.UID);
			Assert.InRange(uid.Received, before, DateTime.Now.AddSeconds(1));

			DateTime received;
			Assert.True(configurations[1].CheckUID("00000002000000aa", out received));
			Assert.False(configurations[1].CheckUID("00000001000000aa", out received));
			// A UID that is not found leaves received at DateTime.MinValue.
			Assert.Equal(DateTime.MinValue, received);
		}
	}
}
