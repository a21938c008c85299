/*
 * Tests the mail accounts against local POP3 and SMTP test servers, using account objects built
 * from autodiscover protocol settings. CreateAccount turns those settings into an identity, adds
 * it to the account manager and brings each bound account online. Each job then runs in a profile
 * of its own; the storage test runs two jobs in one profile to simulate a restart. Messages are
 * placed in the server's maildir with TestServers before receiving. Sending is checked against the
 * files the SMTP sink writes: the message bytes in .eml and the envelope in .env.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using MailClient.Accounts;
using MailClient.Accounts.AutoDiscover;
using MailClient.Commands;
using MailClient.Mail;
using MailClient.Pop3;
using MailClient.Smtp;
using MailClient.Storage;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Mail;
using MailClient.Tests.Storage;
using MailClient.UI.Forms;
using Xunit;

namespace MailClient.Tests.Accounts
{
	/// <summary>
	/// The jobs of the mail accounts, through the account classes as the program creates them,
	/// against dovecot (POP3) and an SMTP sink on 127.0.0.1. Each job runs in a fresh profile in
	/// its own application domain (tests/Storage), as a fresh start of the program.
	/// </summary>
	public class AccountsTests
	{
		/// <summary>
		/// A mail account of the user on the test servers, made from autodiscover settings, added
		/// to the profile, with its POP3 and SMTP accounts online.
		/// </summary>
		private static MailAccount CreateAccount(string user, string accountPassword)
		{
			// Both protocols point at the loopback test ports with SSL off.
			XmlProvider.ProtocolXml pop3 = new XmlProvider.ProtocolXml { Type = "POP3", Server = "127.0.0.1", Port = TestServers.Pop3Port.ToString(), SSL = "off" };
			XmlProvider.ProtocolXml smtp = new XmlProvider.ProtocolXml { Type = "SMTP", Server = "127.0.0.1", Port = TestServers.SmtpPort.ToString(), SSL = "off" };
			IBindingAccount identity;
			// Autodiscover must report OK; the address and credentials come from the user name.
			Assert.Equal(AutoDiscoverStatus.OK, XmlProvider.TryCreateAccount("Test " + user, new[] { pop3, smtp },
				new MailAddress(user + "@mail.test"), new NetworkCredential(user, accountPassword), out identity));
			AccountManager.Instance.Add(identity);
			foreach (IBindableAccount bound in identity.Accounts)
				bound.GoOnline();
			// The cast holds only if the identity is a MailAccount and throws otherwise.
			return (MailAccount)identity;
		}

		private static Pop3Account Pop3Of(MailAccount account)
		{
			return (Pop3Account)account.MailConfiguration.PrimaryReceiveAccount;
		}

		private static List<MailItem> Items(MailAccount account, SpecialFolderType type)
		{
			// The list is copied, so later assertions see a snapshot of the folder.
			return account.GetSpecialFolder(type).MailItems.Cast<MailItem>().ToList();
		}

		private static void DeliverTwo(string user)
		{
			// Emptying first makes the counts exactly two. Deliver also turns CRLF into LF.
			TestServers.EmptyMaildir(user);
			TestServers.Deliver(user, "1.test", "From: a@mail.test\r\nTo: " + user + "@mail.test\r\nSubject: first\r\nMessage-ID: <1@mail.test>\r\n\r\nOne.\r\n");
			// The second body ends with a line holding only a dot, which must survive the POP3
			// end-of-response marker.
			TestServers.Deliver(user, "2.test", "From: b@mail.test\r\nTo: " + user + "@mail.test\r\nSubject: second\r\nMessage-ID: <2@mail.test>\r\n\r\nTwo.\r\n.\r\n");
		}

		[Fact]
		public void AMailAccountIsStoredAndFoundAgainAfterARestart()
		{
			string profile = ProfileDomain.NewProfile();
			ProfileDomain.Run(profile, StoreAccount);
			// Same profile, new domain: the account must be loaded from storage, not from memory.
			ProfileDomain.Run(profile, FindAccount);
		}

		private static void StoreAccount()
		{
			CreateAccount("u1", TestServers.Start());
			// The manager is disposed at the end of this run; the next run in the same profile
			// must find the account.
			AccountManager.Instance.Dispose();
		}

		private static void FindAccount()
		{
			MailAccount found = Assert.Single(AccountManager.Instance.LocalAccounts.OfType<MailAccount>(),
				account => account.MailConfiguration.Address == "u1@mail.test");
			Assert.Equal("Test u1", found.MailConfiguration.PersonName);
			Assert.Equal("u1", found.Configuration.Username);
			// Start returns the same shared password file, so it serves as the expected stored
			// password.
			Assert.Equal(TestServers.Start(), found.Configuration.Password);
			Pop3Account pop3 = Pop3Of(found);
			// Each loaded protocol account must point back to its MailAccount.
			Assert.Same(found, pop3.BindingAccount);
			Assert.Equal("127.0.0.1", pop3.POP3Configuration.Host);
			Assert.Equal(TestServers.Pop3Port, pop3.POP3Configuration.Port);
			SmtpAccount smtp = (SmtpAccount)found.MailConfiguration.PrimarySendAccount;
			Assert.Same(found, smtp.BindingAccount);
			Assert.Equal(TestServers.SmtpPort, smtp.SMTPConfiguration.Port);
			Assert.Contains(pop3, AccountManager.Instance.LocalAccounts);
			Assert.Equal("Local", AccountManager.Instance.DefaultLocalAccount.Configuration.AccountName);
		}

		[Fact]
		public void Pop3ReceivesIntoTheInboxLeavesTheMessagesAndDoesNotFetchThemTwice()
		{
			ProfileDomain.Run(ProfileDomain.NewProfile(), ReceiveAndLeave);
		}

		private static void ReceiveAndLeave()
		{
			DeliverTwo("u2");
			MailAccount account = CreateAccount("u2", TestServers.Start());
			// A newly created POP3 account keeps messages on the server.
			Assert.True(Pop3Of(account).POP3Configuration.LeaveMessagesOnServer);

			account.Receive();
			List<MailItem> inbox = Items(account, SpecialFolderType.Inbox);
			// Subjects are sorted, since the order in which the messages arrive is not checked.
			Assert.Equal(new[] { "first", "second" }, inbox.Select(item => item.Envelope.Subject).OrderBy(s => s).ToArray());
			Assert.Equal(2, TestServers.MessagesOnServer("u2"));

			account.Receive();
			// A second receive must not add copies of messages already fetched.
			Assert.Equal(2, Items(account, SpecialFolderType.Inbox).Count);
		}

		[Fact]
		public void Pop3DeletesTheMessagesFromTheServerWhenToldNotToLeaveThem()
		{
			ProfileDomain.Run(ProfileDomain.NewProfile(), ReceiveAndDelete);
		}

		private static void ReceiveAndDelete()
		{
			DeliverTwo("u3");
			MailAccount account = CreateAccount("u3", TestServers.Start());
			// Changed before receiving, so this receive deletes after fetching.
			Pop3Of(account).POP3Configuration.LeaveMessagesOnServer = false;

			account.Receive();
			Assert.Equal(2, Items(account, SpecialFolderType.Inbox).Count);
			// Zero counts both new and cur in the user's maildir.
			Assert.Equal(0, TestServers.MessagesOnServer("u3"));
		}

		[Fact]
		public void AWrongPop3PasswordAsksForTheLoginAndKeepsTheOneGiven()
		{
			ProfileDomain.Run(ProfileDomain.NewProfile(), ReceiveWithWrongPassword);
		}

		private static void ReceiveWithWrongPassword()
		{
			// The real password is read before the account is created with a wrong one.
			string password = TestServers.Start();
			DeliverTwo("u4");
			MailAccount account = CreateAccount("u4", "wrong");

			// Polls every 100 ms, up to 300 times (about 30 s), for the login dialog.
			// InvalidOperationException is swallowed because OpenForms may change while it is
			// enumerated from this thread.
			Task answer = Task.Run(() =>
			{
				formLogin login = null;
				for (int i = 0; i < 300 && login == null; i++)
				{
					Thread.Sleep(100);
					try { login = Application.OpenForms.OfType<formLogin>().FirstOrDefault(); }
					catch (InvalidOperationException) { }
				}
				Assert.NotNull(login);
				// Invoke runs on the form's thread. Setting DialogResult to OK closes the dialog
				// as if the user confirmed it.
				login.Invoke((MethodInvoker)delegate
				{
					Assert.Equal("u4", login.UserName);
					login.Password = password;
					login.SavePassword = true;
					login.DialogResult = DialogResult.OK;
				});
			});
			// Receive blocks while the dialog is shown, and is released by the task above.
			account.Receive();
			// Wait rethrows any assertion that failed inside the task.
			answer.Wait();

			Assert.Equal(2, Items(account, SpecialFolderType.Inbox).Count);
			// SavePassword makes the corrected password replace the wrong one in the
			// configuration.
			Assert.Equal(password, account.Configuration.Password);
		}

		[Fact]
		public void SmtpSendsAMessageWithAnAttachmentByteForByte()
		{
			ProfileDomain.Run(ProfileDomain.NewProfile(), SendWithAttachment);
		}

		private static void SendWithAttachment()
		{
			MailAccount account = CreateAccount("u5", TestServers.Start());
			string sinkFolder = Path.Combine(TestServers.State, "smtp");
			// The sink folder is shared, so only the file added after this count is checked.
			int before = Directory.GetFiles(sinkFolder, "*.eml").Length;

			MailAddressCollection to = new MailAddressCollection();
			to.Add(new MailAddress("Receiver", "u6@mail.test"));
			MailEnvelope envelope = new MailEnvelope(DateTime.UtcNow, "With attachment", account.MailConfiguration.EmailAddress,
				account.MailConfiguration.EmailAddress, account.MailConfiguration.EmailAddress, to, new MailAddressCollection(),
				new MailAddressCollection(), null, "sent-1@mail.test", MailImportance.Normal);
			// Lines starting with a dot, and a line holding only a dot, exercise SMTP
			// dot-stuffing.
			MailComposer.MimePart text = new MailComposer.MimePart(Encoding.ASCII.GetBytes("Line one\r\n.a line that starts with a dot\r\n.\r\nlast"));
			text.MediaType = "text/plain";
			text.CharSet = "us-ascii";
			text.ContentTransferEncoding = ContentTransferEncoding.SevenBit;
			// The byte cast wraps, so the content repeats 0 to 255; for example, i = 300 gives 44.
			MailComposer.MimePart file = new MailComposer.MimePart(new MemoryStream(Enumerable.Range(0, 1000).Select(i => (byte)i).ToArray()));
			file.MediaType = "application/octet-stream";
			file.Name = "data.bin";
			file.ContentDisposition = new ContentDisposition("attachment");
			file.ContentDisposition.FileName = "data.bin";
			file.ContentTransferEncoding = ContentTransferEncoding.Base64;
			// The multipart container has no body of its own; its content is the two subparts.
			MailComposer.MimePart mixed = new MailComposer.MimePart(Stream.Null);
			mixed.MediaType = "multipart/mixed";
			mixed.Subparts.Add(text);
			mixed.Subparts.Add(file);

			account.GetSpecialFolder(SpecialFolderType.Outbox).MailItems.Add(
				new MailItem(new MailComposer(envelope, mixed), account, MailType.Outbox, DateTime.UtcNow, null, null, null));
			MailItem outgoing = Assert.Single(Items(account, SpecialFolderType.Outbox));
			MemoryStream expected = new MemoryStream();
			// The expected bytes are what the stored outgoing item renders to.
			new MailView(outgoing).Stream.CopyTo(expected);

			account.Send();

			string[] sent = Directory.GetFiles(sinkFolder, "*.eml");
			Assert.Equal(before + 1, sent.Length);
			// Files are named by number and sorted numerically, so 10 comes after 9 (a string sort
			// would not do that), and the last is the newest.
			string eml = sent.OrderBy(f => int.Parse(Path.GetFileNameWithoutExtension(f))).Last();
			string[] envelopeLines = File.ReadAllLines(Path.ChangeExtension(eml, ".env"));
			// The sink's envelope file lists the authentication mechanism with the login, then the
			// sender, then the recipient.
			Assert.Equal(new[] { "CRAM-MD5 u5", "u5@mail.test", "u6@mail.test" }, envelopeLines);
			string expectedText = Encoding.ASCII.GetString(expected.ToArray());
			// The sink's copy ends in a line break, so one is added when the rendering lacks it.
			if (!expectedText.EndsWith("\r\n"))
				expectedText += "\r\n";
			Assert.Equal(expectedText, Encoding.ASCII.GetString(File.ReadAllBytes(eml)));
			// Confirms the compared text really contains the dot lines, so the equality above
			// covers undoing the dot-stuffing.
			Assert.Contains("\r\n.a line that starts with a dot\r\n.\r\nlast", expectedText);

			Assert.Empty(Items(account, SpecialFolderType.Outbox));
			// After sending, the item leaves the Outbox and appears once in Sent.
			Assert.Equal("With attachment", Assert.Single(Items(account, SpecialFolderType.Sent)).Envelope.Subject);
		}
	}
}
