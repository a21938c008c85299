/*
 * Tests that drive the running main window through the shared ProgramHost fixture, one ProgramHost
 * per class. Each test calls helpers on host.Program and asserts on what they return. Some tests
 * first start the local test servers, run openssl to make certificates, open a silent TCP
 * listener, or start a second program process. Accounts, messages and events added by one test
 * stay in the program for the tests after it. For that reason each test uses its own user names
 * (u6 to u9, w1, w2, s1) or Guid-based subjects, and Dispose closes any dialog a test leaves
 * behind.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using MailClient.Accounts;
using MailClient.Tests.Accounts;
using MailClient.UI.Controls.ControlSidebar;
using MailClient.UI.Forms.SidebarForms;
using MailClient.Tests.Imap;
using MailClient.Tests.Storage;
using Xunit;

namespace MailClient.Tests.Shell
{
	/// <summary>
	/// The jobs of the main window, with the program started through Program.Main on a temporary
	/// profile (ProgramHost), once for the class.
	/// </summary>
	[Collection("Program")]
	public class ShellTests : IClassFixture<ProgramHost>, IDisposable
	{
		/// <summary>
		/// xUnit builds a new ShellTests for each test but passes every one of them this same
		/// fixture, so all tests share one program and one profile.
		/// </summary>
		private readonly ProgramHost host;

		public ShellTests(ProgramHost host)
		{
			this.host = host;
		}

		/// <summary>
		/// A dialog that a failed test left open does not fail the tests after it.
		/// </summary>
		public void Dispose()
		{
			// xUnit disposes each test's instance after it runs, so this cleanup follows every
			// test, whether it passed or failed.
			host.Program.CloseDialogs();
		}

		[Fact]
		public void TheMainWindowShowsTheFolderTreeOfTheLocalAccount()
		{
			string localAccount, localInbox;
			// The out values give the names the local account and its inbox should show under; the
			// nodes are the texts the tree shows.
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
			// Each call shows the pane of the given special folder. The test expects the Delete
			// button to be enabled with each of the four, the Inbox being the mail case.
			Assert.True(host.Program.DeleteEnabledWith(MailClient.Storage.Application.SpecialFolderType.DefaultContacts));
			Assert.True(host.Program.DeleteEnabledWith(MailClient.Storage.Application.SpecialFolderType.DefaultCalendar));
			Assert.True(host.Program.DeleteEnabledWith(MailClient.Storage.Application.SpecialFolderType.DefaultTasks));
			Assert.True(host.Program.DeleteEnabledWith(MailClient.Storage.Application.SpecialFolderType.Inbox));
		}

		[Fact]
		public void TheLeftSpinesSectionsShowTheirKindOfItem()
		{
			// The clicks below expect only the mail section to be open, and an earlier test on the
			// shared window may have left other sections open.
			host.Program.CloseSpineSectionsAfterMail();
			// ClickSpineSection returns the name of the pane shown after the click. Index 1 is
			// calendarPanel, 2 is tasks and 3 is contacts.
			Assert.Equal("calendarPanel", host.Program.ClickSpineSection(1));
			Assert.Equal("tasks", host.Program.ClickSpineSection(2));
			Assert.Equal("contacts", host.Program.ClickSpineSection(3));
			// The mail section is open: the first click closes it, the second opens it again.
			Assert.Equal("contacts", host.Program.ClickSpineSection(0));
			Assert.Equal("splitMail", host.Program.ClickSpineSection(0));
		}

		[Fact]
		public void TheGoMenuOpensTheSpinesSectionOfThePaneItShows()
		{
			// The reset makes sure that SpineSectionsOpen()[1] below was set by the Go menu and
			// not by an earlier test.
			host.Program.CloseSpineSectionsAfterMail();
			Assert.True(host.Program.ClickMenu("Go", "Calendar"));
			Assert.Equal("calendarPanel", host.Program.ShownPane());
			// Index 1 is the calendar section, the same index that gave calendarPanel in the spine
			// test.
			Assert.True(host.Program.SpineSectionsOpen()[1]);
		}

		[Fact]
		public void TheContactsShowAsBusinessCardsAndBackAsTheGrid()
		{
			host.Program.ClickMenu("Go", "Contacts");
			// The same menu item toggles the view: the first click shows businessCards, the second
			// brings back the contacts grid.
			Assert.True(host.Program.ClickMenu("View", "Business cards"));
			Assert.Equal("businessCards", host.Program.ShownPane());
			Assert.True(host.Program.ClickMenu("View", "Business cards"));
			Assert.Equal("contacts", host.Program.ShownPane());
		}

		[Fact]
		public void TheCalendarWidgetOpensTheCalendarInItsView()
		{
			Assert.True(host.Program.ClickMenu("Go", "Widgets"));
			Assert.Equal("widgets", host.Program.ShownPane());
			// The returned text is the pane name followed by its view, so the widget label opens
			// the calendar in Month view.
			Assert.Equal("calendarPanel Month", host.Program.ClickWidget("labelMonthWeek"));
		}

		[Fact]
		public void TheEditMenuServesTheCalendarWithItsOwnCommands()
		{
			// The Guid keeps the summary unique, because events from earlier tests stay in the
			// shared calendar and CountEvents counts by summary.
			string summary = "Review " + Guid.NewGuid().ToString("N");
			host.Program.AddEvent(summary);
			host.Program.ClickMenu("Go", "Mail");
			// The test expects ClickMenu to report false here: for Follow up while the mail pane
			// is shown, and for Undo in the calendar before anything has been done there.
			Assert.False(host.Program.ClickMenu("Edit", "Follow up"));

			host.Program.ClickMenu("Go", "Calendar");
			Assert.False(host.Program.ClickMenu("Edit", "Undo"));
			Assert.True(host.Program.ClickMenu("Edit", "Select all"));
			Assert.True(host.Program.ClickMenu("Message", "Delete", true));
			// Only the first count is checked through the cycle: 0 after Delete, 1 after Undo, 0
			// after Redo.
			Assert.Equal(0, host.Program.CountEvents(summary)[0]);
			Assert.True(host.Program.ClickMenu("Edit", "Undo"));
			Assert.Equal(1, host.Program.CountEvents(summary)[0]);
			Assert.True(host.Program.ClickMenu("Edit", "Redo"));
			Assert.Equal(0, host.Program.CountEvents(summary)[0]);
			// This Undo brings the event back, so that Select all and Follow up below have an
			// event to act on.
			Assert.True(host.Program.ClickMenu("Edit", "Undo"));

			Assert.True(host.Program.ClickMenu("Edit", "Select all"));
			Assert.True(host.Program.ClickMenu("Edit", "Follow up"));
			// CountEvents returns more than one count, and both of them must be 1 once Follow up
			// has run.
			Assert.Equal(new[] { 1, 1 }, host.Program.CountEvents(summary));
		}

		[Fact]
		public void TheCalendarShowsTheWorkDaysItsPreferencesSet()
		{
			// Sunday (the seventh work-day setting) is DayOfWeek 0.
			host.Program.ClickMenu("Go", "Calendar");
			// The first returned flag follows the setting: true after turning the seventh day on,
			// false after turning it off.
			Assert.True(host.Program.SetWorkDayInCalendarPreferences(7, true)[0]);
			Assert.False(host.Program.SetWorkDayInCalendarPreferences(7, false)[0]);
		}

		[Fact]
		public void OpenInTheFolderTreesMenuShowsTheFolder()
		{
			// OpenFromFolderMenu returns the name of the folder shown, which must be the one
			// opened.
			Assert.Equal("Archive", host.Program.OpenFromFolderMenu("Archive"));
		}

		[Fact]
		public void AStoredMessageShowsInTheListAndSelectedInTheMessagePane()
		{
			// The raw message is CRLF-separated headers, an empty line, then the body whose text
			// the pane must show.
			host.Program.PutInInbox("From: Anna <anna@example.org>\r\nTo: me@example.net\r\nSubject: Minutes of Monday\r\n" +
				"Date: Tue, 1 Apr 2025 10:00:00 +0200\r\nMessage-ID: <minutes@example.org>\r\n\r\nThe budget was approved.\r\n");

			Assert.Contains("Minutes of Monday", host.Program.ShowInbox());
			Assert.True(host.Program.StatusShowsInboxCounts());
			// SelectMessage returns the text the message pane shows, so the body line proves the
			// message was rendered.
			Assert.Contains("The budget was approved.", host.Program.SelectMessage("Minutes of Monday"));
		}

		[Fact]
		public void RestingOnARowOfTheSidebarsHistoriesShowsItsDetails()
		{
			// A multipart message with a text part and a named PDF attachment gives both the
			// communication history and the attachment history a row for this message.
			host.Program.PutInInbox("From: Fay <fay@example.org>\r\nTo: me@example.net\r\nSubject: The report\r\nMIME-Version: 1.0\r\n" +
				"Content-Type: multipart/mixed; boundary=\"b1\"\r\n\r\n--b1\r\nContent-Type: text/plain\r\n\r\nAttached.\r\n" +
				"--b1\r\nContent-Type: application/pdf; name=\"report.pdf\"\r\nContent-Disposition: attachment; filename=\"report.pdf\"\r\n" +
				"Content-Transfer-Encoding: base64\r\n\r\nJVBERi0xLjQK\r\n--b1--\r\n");
			Assert.Contains("The report", host.Program.ShowInbox());
			host.Program.SelectMessage("The report");

			// Each call names the sidebar box that holds the row and the details form that resting
			// on the row is expected to open.
			Assert.True(host.Program.RestOnSidebarRow(typeof(ControlSidebarBoxCommunicationHistory), typeof(FormSidebarCommunicationHistoryDetails)));
			Assert.True(host.Program.RestOnSidebarRow(typeof(ControlSidebarBoxAttachmentHistory), typeof(FormSidebarAttachmentDetails)));
		}

		[Fact]
		public void FileImportFacebookFriendsMakesContactsOfTheFriendsTheServiceGives()
		{
			// The import is given one friend's first and last name, and it returns the names of
			// the contacts it made.
			Assert.Equal(new[] { "Ann Lee" }, host.Program.ImportFacebookFriend("Ann", "Lee"));
		}

		[Fact]
		public void AMessageFileThatCannotBeOpenedIsReportedAndTheProgramRunsOn()
		{
			// missing.eml is never written, and notes.eml holds plain text with no headers, which
			// covers two different failures.
			string missing = Path.Combine(host.ProfilePath, "missing.eml"), notAMessage = Path.Combine(host.ProfilePath, "notes.eml");
			File.WriteAllText(notAMessage, "not a message\r\n");

			// The report returned for each failed open must name the file.
			Assert.Contains(missing, host.Program.OpenMessageFile(missing));
			Assert.Contains(notAMessage, host.Program.OpenMessageFile(notAMessage));
			string localAccount, localInbox;
			// A tree that is still non-empty after both failures shows the program kept running.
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
			// The certificate and key are bundled as PKCS#12 protected by the password pw, using
			// SHA1 and 3DES for the key, the certificate and the MAC.
			openssl(dir, "pkcs12 -export -in cert.pem -inkey key.pem -out me.p12 -passout pass:pw -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");
			// This encrypts body.txt with AES-256 to cert.pem and writes a complete message with
			// From, To and Subject headers.
			openssl(dir, "smime -encrypt -aes256 -in body.txt -out encrypted.eml -from anna@example.org -to me@example.net -subject Encrypted cert.pem");
			// The key is imported before the message is stored, so the program has it when the
			// message is shown.
			host.Program.ImportPersonalCertificate(Path.Combine(dir, "me.p12"), "pw");

			host.Program.PutInInbox(File.ReadAllText(Path.Combine(dir, "encrypted.eml")));

			Assert.Contains("Encrypted", host.Program.ShowInbox());
			// The body text exists only inside the encrypted part, so finding it in the pane
			// proves it was decrypted.
			Assert.Contains("Only for me: the budget stands.", host.Program.SelectMessage("Encrypted"));
		}

		[Fact]
		public void ACertificateImportedFromToolsSignsASecurityProfileThatIsStored()
		{
			string dir = Path.Combine(host.ProfilePath, "certificates");
			Directory.CreateDirectory(dir);
			openssl(dir, "req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -days 2 -subj /CN=Signer/emailAddress=signer@example.net");
			openssl(dir, "pkcs12 -export -in cert.pem -inkey key.pem -out signer.p12 -passout pass:pw -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");

			// Each returned profile is a string whose text up to the first "|" is the profile
			// name.
			string[] profiles = host.Program.ImportCertificateAndMakeProfile(Path.Combine(dir, "signer.p12"), "pw", "Signer", "Work");

			// The default profile a new profile holds, and the one made, with its certificate.
			Assert.Equal(2, profiles.Length);
			Assert.Contains(profiles, profile => profile.StartsWith("Work|") && profile.Contains("Signer"));
		}

		/// <summary>
		/// This runs openssl in dir and fails the test with openssl's error output when the exit
		/// code is not 0. openssl must be on the PATH.
		/// </summary>
		private static void openssl(string dir, string arguments)
		{
			using (Process process = Process.Start(new ProcessStartInfo("openssl", arguments) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardError = true }))
			{
				// Standard error is read to the end before WaitForExit, so a full pipe buffer
				// cannot leave both processes waiting on each other.
				string error = process.StandardError.ReadToEnd();
				process.WaitForExit();
				Assert.True(process.ExitCode == 0, error);
			}
		}

		[Fact]
		public void AComposedMessageIsSentThroughSmtpAndKeptInSent()
		{
			// Start returns the password the test accounts use on the local servers.
			string password = TestServers.Start();
			// The SMTP server writes each message it receives as a .eml file in this folder, and
			// the last assertion reads them.
			string sink = Path.Combine(TestServers.State, "smtp");
			host.Program.AddAccount("u6", password, TestServers.Pop3Port, TestServers.SmtpPort);

			string subject = "Compose " + Guid.NewGuid().ToString("N");

			host.Program.ComposeAndSend("u6@mail.test", "u1@mail.test", subject, "Written in the compose window.");

			Assert.Contains(subject, host.Program.SentSubjects("u6@mail.test"));
			// The same Guid subject is found in the server's files, which proves the message
			// really went out over SMTP and was not only filed in Sent.
			Assert.Contains(Directory.GetFiles(sink, "*.eml"), file => File.ReadAllText(file).Contains(subject));
		}

		[Fact]
		public void AMessageSentFromAnImapIdentityIsAppendedToTheServersSent()
		{
			string password = TestServers.Start();
			// A raw connection, disposed right after use, clears the mailbox of s1 before the
			// program logs in.
			using (RawImap raw = new RawImap(TestServers.ImapPort, "s1", password))
				raw.Clear();
			// The fifth argument makes this an IMAP account, with the IMAP port as the incoming
			// server.
			host.Program.AddAccount("s1", password, TestServers.ImapPort, TestServers.SmtpPort, "IMAP");
			string subject = "Imap sent " + Guid.NewGuid().ToString("N");

			host.Program.ComposeAndSend("s1@mail.test", "u1@mail.test", subject, "Kept on the server.");

			Assert.Contains(subject, host.Program.SentSubjects("s1@mail.test"));
			using (RawImap raw = new RawImap(TestServers.ImapPort, "s1", password))
			{
				raw.Run("SELECT Sent");
				// An IMAP SEARCH with no match answers with the bare line "* SEARCH"; once the
				// appended message is there, the line also carries its number. The subject is
				// quoted because it contains spaces.
				Assert.True(ImapProfile.WaitFor(() => raw.Run("SEARCH SUBJECT " + RawImap.Quote(subject))[0] != "* SEARCH", 30000));
			}
		}

		[Fact]
		public void TheNameTypedInAnAccountsSettingsIsKeptAndItsPasswordsAreMasked()
		{
			host.Program.AddAccount("u7", "pw", 9, 9);

			// The password field shows one mask character per character, so the two-character "pw"
			// shows as "**".
			Assert.Equal("**", host.Program.NameAccount("u7@mail.test", "Ursula Seven"));
			// FindTheName runs through ProfileDomain on the same profile, apart from the running
			// program, so the name is checked as it was stored.
			ProfileDomain.Run(host.ProfilePath + Path.DirectorySeparatorChar, FindTheName);
		}

		private static void FindTheName()
		{
			// The account is matched by its address, and its stored person name must be the one
			// typed.
			Assert.Contains(AccountManager.Instance.LocalAccounts, account => account is MailAccount &&
				((MailAccount)account).MailConfiguration.Address == "u7@mail.test" && ((MailAccount)account).MailConfiguration.PersonName == "Ursula Seven");
		}

		[Fact]
		public void AnAddressOfADomainInTheProvidersFileFillsTheServers()
		{
			host.Program.AddAccount("u8", "pw", 9, 9);

			// The lock is shared with AccountRulesTests, which also writes providers.xml, so the
			// two cannot change the file at the same time.
			lock (AccountRulesTests.ProvidersFile)
			{
				string file = Path.Combine(System.Windows.Forms.Application.StartupPath, "providers.xml");
				// A null here means there was no file before the test, which decides the clean-up
				// in the finally block.
				string shipped = File.Exists(file) ? File.ReadAllText(file) : null;
				File.WriteAllText(file, AccountRulesTests.Providers);
				try
				{
					// The test providers data must fill in the incoming and the outgoing server as
					// "host:port|host:port" for the isp.test domain.
					Assert.Equal("127.0.0.1:11110|127.0.0.1:11025", host.Program.TypeAddressInAccountSettings("u8@mail.test", "jane@isp.test"));
				}
				finally
				{
					// The finally block puts the folder back as it was: it deletes the file when
					// there was none before, and otherwise rewrites the saved text.
					if (shipped == null)
						File.Delete(file);
					else
						File.WriteAllText(file, shipped);
				}
			}
		}

		[Fact]
		public void AWrongSmtpPasswordShowsInTheStatusBarAndTheMessageStaysInTheOutbox()
		{
			TestServers.Start();
			// SMTP logon uses the password "wrong", which the server refuses.
			host.Program.AddAccount("w1", "wrong", 9, TestServers.SmtpPort);

			host.Program.ComposeAndSend("w1@mail.test", "u1@mail.test", "Wrong password", "Not sent.");

			// The expected status is the resource text filled with the server's refusal line,
			// followed by a new line.
			string refused = string.Format(MailClient.Resources.Protocols.Smtp_base.TheAuthenticationFailed3, "5.7.8 Authentication credentials invalid" + Environment.NewLine);
			// The helper waits, with 20 as its limit, for the status to show that text and then
			// returns the outbox subjects. The message must still be there.
			Assert.Equal(new[] { "Wrong password" }, host.Program.OutboxOnceStatusShows("w1@mail.test", refused, 20));
		}

		[Fact]
		public void ASilentSmtpServerEndsTheSendAfterTheTimeout()
		{
			// The system accepts the connections; nothing ever answers them.
			TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
			silent.Start();
			try
			{
				// The incoming port 9 is never contacted here; SMTP goes to the listener, which
				// never answers.
				host.Program.AddAccount("w2", "pw", 9, ((IPEndPoint)silent.LocalEndpoint).Port);

				host.Program.ComposeAndSend("w2@mail.test", "u1@mail.test", "Silent server", "Not sent.");

				// The limit is 60 here, not 20, because the status only changes once the send
				// times out.
				Assert.Equal(new[] { "Silent server" }, host.Program.OutboxOnceStatusShows("w2@mail.test", MailClient.Resources.Protocols.Smtp_base.ConnectFailedWithReason6, 60));
			}
			finally
			{
				// Stopping the listener in finally frees the port even when an assertion fails.
				silent.Stop();
			}
		}

		[Fact]
		public void AMacOSNotificationAndAMailtoLinkOpenTheComposeWindow()
		{
			// One mailto arrives as a macOS notification and one as a link, and each carries its
			// own address and subject.
			host.Program.NewMessageThroughMacOS("mailto:carol@example.org?subject=From%20a%20notification", "mailto:dan@example.org?subject=From%20a%20link");

			// ComposeWindows returns "address|subject" for each open compose window, with the %20
			// in the subject decoded to spaces.
			Assert.Contains("carol@example.org|From a notification", host.Program.ComposeWindows());
			Assert.Contains("dan@example.org|From a link", host.Program.ComposeWindows());
		}

		[Fact]
		public void ASecondStartWithAMailtoOpensTheComposeWindowOfTheFirst()
		{
			// The program's own folder: the test run's shadow copy of it lacks the assemblies not loaded yet.
			string exe = new Uri(typeof(MailClient.Program).Assembly.CodeBase).LocalPath;
			// The second process gets the same profile as the running program, plus a mailto. The
			// quotes keep paths with spaces whole.
			using (Process second = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" --profile \"" + host.ProfilePath + "\" \"mailto:bob@example.org?subject=From%20the%20second%20start\"") { UseShellExecute = false }))
			{
				// Process.WaitForExit takes milliseconds, so the second start must hand over its
				// mailto and exit with code 0 within a minute.
				Assert.True(second.WaitForExit(60000));
				Assert.Equal(0, second.ExitCode);
			}

			// The compose window for the second start's mailto must open in the first, already
			// running program.
			Assert.Contains("bob@example.org|From the second start", host.Program.ComposeWindows());
		}
	}
}
