using System;
using System.Diagnostics;
using System.IO;
using MailClient.Tests.Accounts;
using Xunit;

namespace MailClient.Tests.Shell
{
	/// <summary>
	/// The jobs of the main window, with the program started through Program.Main on a temporary
	/// profile (ProgramHost), once for the class.
	/// </summary>
	[Collection("Program")]
	public class ShellTests : IClassFixture<ProgramHost>
	{
		private readonly ProgramHost host;

		public ShellTests(ProgramHost host)
		{
			this.host = host;
		}

		[Fact]
		public void TheMainWindowShowsTheFolderTreeOfTheLocalAccount()
		{
			string localAccount, localInbox;
			string[] nodes = host.Program.FolderTree(out localAccount, out localInbox);

			// A node may carry more than the name (the unread count of a folder, for one).
			Assert.Contains(nodes, node => node.StartsWith(localAccount));
			Assert.Contains(nodes, node => node.StartsWith(localInbox));
		}

		[Fact]
		public void AnAddedAccountShowsInTheFolderTree()
		{
			host.Program.AddAccount("u9", "pw", 9, 9);

			string localAccount, localInbox;
			Assert.Contains(host.Program.FolderTree(out localAccount, out localInbox), node => node.StartsWith("u9@mail.test"));
		}

		[Fact]
		public void TheToolStripsDeleteServesTheContactTheEventAndTheTaskPanes()
		{
			Assert.True(host.Program.DeleteEnabledWith(MailClient.Storage.Application.SpecialFolderType.DefaultContacts));
			Assert.True(host.Program.DeleteEnabledWith(MailClient.Storage.Application.SpecialFolderType.DefaultCalendar));
			Assert.True(host.Program.DeleteEnabledWith(MailClient.Storage.Application.SpecialFolderType.DefaultTasks));
			Assert.True(host.Program.DeleteEnabledWith(MailClient.Storage.Application.SpecialFolderType.Inbox));
		}

		[Fact]
		public void AStoredMessageShowsInTheListAndSelectedInTheMessagePane()
		{
			host.Program.PutInInbox("From: Anna <anna@example.org>\r\nTo: me@example.net\r\nSubject: Minutes of Monday\r\n" +
				"Date: Tue, 1 Apr 2025 10:00:00 +0200\r\nMessage-ID: <minutes@example.org>\r\n\r\nThe budget was approved.\r\n");

			Assert.Contains("Minutes of Monday", host.Program.ShowInbox());
			Assert.True(host.Program.StatusShowsInboxCounts());
			Assert.Contains("The budget was approved.", host.Program.SelectMessage("Minutes of Monday"));
		}

		[Fact]
		public void AMessageFileThatCannotBeOpenedIsReportedAndTheProgramRunsOn()
		{
			string missing = Path.Combine(host.ProfilePath, "missing.eml"), notAMessage = Path.Combine(host.ProfilePath, "notes.eml");
			File.WriteAllText(notAMessage, "not a message\r\n");

			Assert.Contains(missing, host.Program.OpenMessageFile(missing));
			Assert.Contains(notAMessage, host.Program.OpenMessageFile(notAMessage));
			string localAccount, localInbox;
			Assert.NotEmpty(host.Program.FolderTree(out localAccount, out localInbox));
		}

		[Fact]
		public void AnEncryptedMessageShowsDecryptedInTheMessagePane()
		{
			// A personal certificate made now, imported as the certificate manager does, and a
			// message encrypted (S/MIME enveloped data) to it.
			string dir = Path.Combine(host.ProfilePath, "smime");
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "body.txt"), "Content-Type: text/plain; charset=us-ascii\r\n\r\nOnly for me: the budget stands.\r\n");
			openssl(dir, "req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -days 2 -subj /CN=Me/emailAddress=me@example.net");
			openssl(dir, "pkcs12 -export -in cert.pem -inkey key.pem -out me.p12 -passout pass:pw -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");
			openssl(dir, "smime -encrypt -aes256 -in body.txt -out encrypted.eml -from anna@example.org -to me@example.net -subject Encrypted cert.pem");
			host.Program.ImportPersonalCertificate(Path.Combine(dir, "me.p12"), "pw");

			host.Program.PutInInbox(File.ReadAllText(Path.Combine(dir, "encrypted.eml")));

			Assert.Contains("Encrypted", host.Program.ShowInbox());
			Assert.Contains("Only for me: the budget stands.", host.Program.SelectMessage("Encrypted"));
		}

		private static void openssl(string dir, string arguments)
		{
			using (Process process = Process.Start(new ProcessStartInfo("openssl", arguments) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardError = true }))
			{
				string error = process.StandardError.ReadToEnd();
				process.WaitForExit();
				Assert.True(process.ExitCode == 0, error);
			}
		}

		[Fact]
		public void AComposedMessageIsSentThroughSmtpAndKeptInSent()
		{
			string password = TestServers.Start();
			string sink = Path.Combine(TestServers.State, "smtp");
			host.Program.AddAccount("u6", password, TestServers.Pop3Port, TestServers.SmtpPort);

			string subject = "Compose " + Guid.NewGuid().ToString("N");

			host.Program.ComposeAndSend("u6@mail.test", "u1@mail.test", subject, "Written in the compose window.");

			Assert.Contains(subject, host.Program.SentSubjects("u6@mail.test"));
			Assert.Contains(Directory.GetFiles(sink, "*.eml"), file => File.ReadAllText(file).Contains(subject));
		}

		[Fact]
		public void AMacOSNotificationAndAMailtoLinkOpenTheComposeWindow()
		{
			host.Program.NewMessageThroughMacOS("mailto:carol@example.org?subject=From%20a%20notification", "mailto:dan@example.org?subject=From%20a%20link");

			Assert.Contains("carol@example.org|From a notification", host.Program.ComposeWindows());
			Assert.Contains("dan@example.org|From a link", host.Program.ComposeWindows());
		}

		[Fact]
		public void ASecondStartWithAMailtoOpensTheComposeWindowOfTheFirst()
		{
			// The program's own folder: the test run's shadow copy of it lacks the assemblies not loaded yet.
			string exe = new Uri(typeof(MailClient.Program).Assembly.CodeBase).LocalPath;
			using (Process second = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" --profile \"" + host.ProfilePath + "\" \"mailto:bob@example.org?subject=From%20the%20second%20start\"") { UseShellExecute = false }))
			{
				Assert.True(second.WaitForExit(60000));
				Assert.Equal(0, second.ExitCode);
			}

			Assert.Contains("bob@example.org|From the second start", host.Program.ComposeWindows());
		}
	}
}
