/*
 * Integration tests of ImapAccount against a local IMAP server, through an ImapProfile fixture
 * shared by the whole class. A test first sets up server state with RawImap commands. It then
 * calls GoOnline and ImapProfile.Synchronize on a folder. Last, it compares the local Folder and
 * MailItem objects with what a fresh RawImap connection reads back from the server. The helpers
 * build messages, open raw connections, take a snapshot of a folder's items, read a body through
 * MailView and find a subfolder by path. One test connects through a BareServerProxy and
 * afterwards inspects the commands it forwarded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MailClient.Imap;
using MailClient.Mail;
using MailClient.Storage;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Mail;
using MailClient.Tests.Accounts;
using Xunit;
using Folder = MailClient.Storage.Application.Folder;

namespace MailClient.Tests.Imap
{
	/// <summary>
	/// An IMAP account against dovecot on 127.0.0.1: it goes online, keeps the server's folders
	/// and messages, and carries local changes to the server.
	/// </summary>
	public class ImapSynchronizerTests : IClassFixture<ImapProfile>
	{
		/// <summary>
		/// Shared fixture that creates the accounts and supplies the password Raw uses for direct
		/// logins.
		/// </summary>
		private readonly ImapProfile profile;

		public ImapSynchronizerTests(ImapProfile profile)
		{
			this.profile = profile;
		}

		/// <summary>
		/// Builds a plain-text message with fixed headers. A new Message-ID is generated unless one
		/// is given, so two calls with the same subject still differ.
		/// </summary>
		private static string Message(string subject, string body, string messageId = null)
		{
			return "From: Ann Example <ann@example.org>\r\nTo: bob@example.org\r\nSubject: " + subject +
				"\r\nDate: Mon, 1 Jun 2026 10:00:00 +0000\r\nMessage-ID: <" + (messageId ?? Guid.NewGuid().ToString("N") + "@example.org") +
				">\r\nContent-Type: text/plain; charset=utf-8\r\n\r\n" + body + "\r\n";
		}

		/// <summary>
		/// Opens a direct IMAP connection as the given user, outside the client, so tests can
		/// change or inspect the server on their own.
		/// </summary>
		private RawImap Raw(string user, int port = TestServers.ImapPort)
		{
			return new RawImap(port, user, this.profile.Password);
		}

		/// <summary>
		/// Copies the items into a new list, so counts and queries work on a snapshot.
		/// </summary>
		private static List<MailItem> Items(Folder folder)
		{
			return folder.MailItems.ToList();
		}

		private static string Body(MailItem item)
		{
			using (StreamReader reader = new StreamReader(new MailView(item).Stream))
			{
				return reader.ReadToEnd();
			}
		}

		/// <summary>
		/// Finds a child folder by joining the parent's path, the parent's delimiter and the name.
		/// </summary>
		private static Folder Sub(Folder parent, string name)
		{
			return Folder.GetFolder(parent.Path + parent.Delimiter + name);
		}

		[Fact]
		public void GoingOnlineBringsTheServerFolderTreeAndItsSpecialFolders()
		{
			ImapAccount account = this.profile.CreateAccount("i1");
			using (RawImap raw = this.Raw("i1"))
			{
				raw.Run("CREATE Projects");
				raw.Run("CREATE Projects.2026");
			}
			account.GoOnline();
			// The inbox is synchronized before any subfolder lookup, and the server's folder tree
			// is expected to be present locally afterwards.
			ImapProfile.Synchronize(account.GetSpecialFolder(SpecialFolderType.Inbox));

			Folder root = account.AccountFolder;
			Assert.NotNull(Sub(Sub(root, "Projects"), "2026"));
			// dovecot marks Junk as the junk folder (\Junk); the others have the default names.
			Assert.Equal(Sub(root, "Junk"), account.GetSpecialFolder(SpecialFolderType.Spam));
			Assert.Equal(SpecialFolderType.Trash, Sub(root, "Trash").SpecialType);
			Assert.Equal(SpecialFolderType.Sent, Sub(root, "Sent").SpecialType);
			Assert.Equal(SpecialFolderType.Draft, Sub(root, "Drafts").SpecialType);
		}

		[Fact]
		public void TheInboxGetsTheServerMessagesWithEnvelopeFlagsAndBodyOnDemand()
		{
			ImapAccount account = this.profile.CreateAccount("i2");
			using (RawImap raw = this.Raw("i2"))
			{
				// The first message is stored already seen and flagged, the second with no flags,
				// so IsUnread and Flagged can be told apart locally.
				raw.Append("INBOX", Message("First", "Hello from the server"), "\\Seen \\Flagged");
				// A multipart message with a base64 attachment part, used to check HasAttachments
				// and the attachment's file name.
				raw.Append("INBOX", "From: ann@example.org\r\nSubject: Second\r\nMIME-Version: 1.0\r\n" +
					"Content-Type: multipart/mixed; boundary=\"b1\"\r\n\r\n--b1\r\nContent-Type: text/plain\r\n\r\nSee the file.\r\n" +
					"--b1\r\nContent-Type: application/octet-stream; name=\"a.bin\"\r\nContent-Disposition: attachment; filename=\"a.bin\"\r\n" +
					"Content-Transfer-Encoding: base64\r\n\r\nAAEC\r\n--b1--\r\n", "");
			}
			account.GoOnline();
			Folder inbox = account.GetSpecialFolder(SpecialFolderType.Inbox);
			ImapProfile.Synchronize(inbox);

			// Sorted by subject so the assertions do not rely on the order the items are held in
			// locally.
			List<MailItem> items = Items(inbox).OrderBy(i => i.Envelope.Subject).ToList();
			Assert.Equal(new[] { "First", "Second" }, items.Select(i => i.Envelope.Subject).ToArray());
			Assert.Equal("ann@example.org", items[0].Envelope.From.Address);
			Assert.False(items[0].IsUnread);
			Assert.True(items[0].Flagged);
			Assert.True(items[1].IsUnread);
			Assert.True(items[1].HasAttachments);

			Assert.Contains("Hello from the server", Body(items[0]));
			Assert.Contains("See the file.", Body(items[1]));
			Assert.Equal("a.bin", new MailView(items[1]).Attachments[0].FileName);
		}

		[Fact]
		public void ReadAndFlaggedGoToTheServerAndServerChangesComeBack()
		{
			ImapAccount account = this.profile.CreateAccount("i3");
			using (RawImap raw = this.Raw("i3"))
			{
				raw.Append("INBOX", Message("Flags", "x"), "");
			}
			account.GoOnline();
			Folder inbox = account.GetSpecialFolder(SpecialFolderType.Inbox);
			ImapProfile.Synchronize(inbox);

			MailItem item = Items(inbox).Single();
			// Changed only locally. The next Synchronize is expected to push both flags, which the
			// raw connection then sees.
			item.IsUnread = false;
			item.Flagged = true;
			ImapProfile.Synchronize(inbox);

			using (RawImap raw = this.Raw("i3"))
			{
				// The box holds one message, so the single value from Messages is its flag string.
				string flags = raw.Messages("INBOX").Values.Single();
				Assert.Contains("\\Seen", flags);
				Assert.Contains("\\Flagged", flags);

				raw.Run("SELECT INBOX");
				// The flag is removed directly on the server, and the Synchronize that follows
				// checks the direction from server to client.
				raw.Run("UID STORE 1:* -FLAGS (\\Flagged)");
			}
			ImapProfile.Synchronize(inbox);
			Assert.False(Items(inbox).Single().Flagged);

			// The inbox is active (watched with IDLE): a change on the server shows by itself.
			using (RawImap raw = this.Raw("i3"))
			{
				raw.Run("SELECT INBOX");
				raw.Run("UID STORE 1:* -FLAGS (\\Seen)");
			}
			// Polled for up to 20 seconds with no Synchronize call in between.
			Assert.True(ImapProfile.WaitFor(() => item.IsUnread, 20000));
		}

		[Fact]
		public void AMessageMovedToTrashAndDeletedThereLeavesTheServer()
		{
			ImapAccount account = this.profile.CreateAccount("i4");
			using (RawImap raw = this.Raw("i4"))
			{
				raw.Append("INBOX", Message("Old news", "x"), "");
			}
			account.GoOnline();
			Folder inbox = account.GetSpecialFolder(SpecialFolderType.Inbox);
			Folder trash = account.GetSpecialFolder(SpecialFolderType.Trash);
			ImapProfile.Synchronize(inbox);

			// Moving from the inbox to Trash and then synchronizing Trash should leave INBOX empty
			// and exactly one copy in Trash, both locally and on the server.
			inbox.MailItems.MoveToTrash(Items(inbox).Single());
			ImapProfile.Synchronize(trash);
			using (RawImap raw = this.Raw("i4"))
			{
				Assert.Empty(raw.Messages("INBOX"));
				Assert.Single(raw.Messages("Trash"));
			}
			Assert.Empty(Items(inbox));
			Assert.Equal("Old news", Items(trash).Single().Envelope.Subject);

			// MoveToTrash on an item already in Trash deletes it, so the server's Trash ends up
			// empty.
			trash.MailItems.MoveToTrash(Items(trash).Single());
			ImapProfile.Synchronize(trash);
			using (RawImap raw = this.Raw("i4"))
			{
				Assert.Empty(raw.Messages("Trash"));
			}
			Assert.Empty(Items(trash));
		}

		[Fact]
		public void FoldersAreCreatedRenamedAndDeletedOnTheServer()
		{
			ImapAccount account = this.profile.CreateAccount("i5");
			account.GoOnline();
			ImapProfile.Synchronize(account.GetSpecialFolder(SpecialFolderType.Inbox));

			// Folders are created locally and checked on the server right away, with no
			// Synchronize in between. The server names show '.' as its hierarchy separator.
			Folder work = account.AccountFolder.CreateFolder(new Folder(FolderType.Mail, "Work"));
			Folder sub = work.CreateFolder(new Folder(FolderType.Mail, "Reports"));
			using (RawImap raw = this.Raw("i5"))
			{
				Assert.Contains("Work", raw.Mailboxes());
				Assert.Contains("Work.Reports", raw.Mailboxes());
			}

			// Setting Name renames the folder on the server, and the child folder moves along
			// under the new parent name.
			work.Name = "Job";
			using (RawImap raw = this.Raw("i5"))
			{
				List<string> names = raw.Mailboxes();
				Assert.Contains("Job.Reports", names);
				Assert.DoesNotContain("Work", names);
			}
			// The subfolder still reaches its server folder under the new name.
			ImapProfile.Synchronize(Sub(Sub(account.AccountFolder, "Job"), "Reports"));

			// Deleting the parent removes its subfolder on the server as well.
			Sub(account.AccountFolder, "Job").Delete();
			using (RawImap raw = this.Raw("i5"))
			{
				Assert.DoesNotContain("Job", raw.Mailboxes());
				Assert.DoesNotContain("Job.Reports", raw.Mailboxes());
			}
		}

		[Fact]
		public void AMessageSavedToDraftsIsAppendedOnce()
		{
			ImapAccount account = this.profile.CreateAccount("i6");
			account.GoOnline();
			Folder drafts = account.GetSpecialFolder(SpecialFolderType.Draft);
			ImapProfile.Synchronize(drafts);

			IMail mail = new MailParser(new MemoryStream(Encoding.UTF8.GetBytes(Message("Draft one", "Unfinished"))));
			drafts.MailItems.Add(new MailItem(mail, account, MailType.Draft, DateTime.UtcNow, null, null, null));
			// Synchronized twice in a row, so a second pass that appended the draft again would
			// show as two server messages.
			ImapProfile.Synchronize(drafts);
			ImapProfile.Synchronize(drafts);

			using (RawImap raw = this.Raw("i6"))
			{
				Assert.Single(raw.Messages("Drafts"));
			}
			MailItem item = Items(drafts).Single();
			Assert.Equal("Draft one", item.Envelope.Subject);
		}

		[Fact]
		public void OfflineChangesReachTheServerOnlineAgainWithoutDuplicates()
		{
			ImapAccount account = this.profile.CreateAccount("i7");
			using (RawImap raw = this.Raw("i7"))
			{
				raw.Append("INBOX", Message("One", "1"), "");
				raw.Append("INBOX", Message("Two", "2"), "");
			}
			account.GoOnline();
			Folder inbox = account.GetSpecialFolder(SpecialFolderType.Inbox);
			ImapProfile.Synchronize(inbox);
			Assert.Equal(2, Items(inbox).Count);

			// The change is made while offline. After going online, the count and the single seen
			// message show that it reached the server and that no message was duplicated.
			account.GoOffline();
			Items(inbox).First(i => i.Envelope.Subject == "One").IsUnread = false;
			account.GoOnline();
			ImapProfile.Synchronize(inbox);

			Assert.Equal(2, Items(inbox).Count);
			using (RawImap raw = this.Raw("i7"))
			{
				Assert.Equal(1, raw.Messages("INBOX").Values.Count(flags => flags.Contains("\\Seen")));
			}
		}

		[Fact]
		public void ANewUidValidityReplacesTheLocalCopies()
		{
			ImapAccount account = this.profile.CreateAccount("i8");
			using (RawImap raw = this.Raw("i8"))
			{
				raw.Run("CREATE Box");
				raw.Append("Box", Message("Before", "x"), "");
			}
			account.GoOnline();
			ImapProfile.Synchronize(account.GetSpecialFolder(SpecialFolderType.Inbox));
			Folder box = Sub(account.AccountFolder, "Box");
			ImapProfile.Synchronize(box);
			Assert.Equal("Before", Items(box).Single().Envelope.Subject);

			// The folder is made again on the server: same name, new UIDVALIDITY, UID 1 again.
			account.GoOffline();
			using (RawImap raw = this.Raw("i8"))
			{
				// Deleting and creating the box again happens while the account is offline, so the
				// client sees only the result when it goes online.
				raw.Run("DELETE Box");
				raw.Run("CREATE Box");
				raw.Append("Box", Message("After", "y"), "");
			}
			account.GoOnline();
			ImapProfile.Synchronize(box);

			// Only the new message remains. The old local copy is neither kept nor confused with
			// the new one.
			Assert.Equal("After", Items(box).Single().Envelope.Subject);
		}

		[Fact]
		public void AFolderEmptiedOnTheServerIsEmptiedHere()
		{
			ImapAccount account = this.profile.CreateAccount("i9");
			using (RawImap raw = this.Raw("i9"))
			{
				raw.Run("CREATE Empty");
				raw.Append("INBOX", Message("Going", "x"), "");
			}
			account.GoOnline();
			Folder inbox = account.GetSpecialFolder(SpecialFolderType.Inbox);
			ImapProfile.Synchronize(inbox);
			// Synchronizing a server folder with no messages leaves it empty locally. It also sets
			// the starting state before the inbox is emptied on the server.
			ImapProfile.Synchronize(Sub(account.AccountFolder, "Empty"));
			Assert.Empty(Items(Sub(account.AccountFolder, "Empty")));
			Assert.Single(Items(inbox));

			using (RawImap raw = this.Raw("i9"))
			{
				raw.Run("SELECT INBOX");
				// Marks every message deleted and expunges, which empties INBOX on the server
				// outside the client.
				raw.Run("UID STORE 1:* +FLAGS.SILENT (\\Deleted)");
				raw.Run("EXPUNGE");
			}
			ImapProfile.Synchronize(inbox);
			Assert.Empty(Items(inbox));
		}

		[Fact]
		public void AServerWithoutIdleAndUidplusIsKeptInStepToo()
		{
			// The account connects to the proxy's port instead of the server's, and the proxy
			// records every command the client sends.
			using (BareServerProxy proxy = new BareServerProxy(TestServers.ImapPort))
			{
				ImapAccount account = this.profile.CreateAccount("i10", proxy.Port);
				account.GoOnline();
				Folder drafts = account.GetSpecialFolder(SpecialFolderType.Draft);
				Folder trash = account.GetSpecialFolder(SpecialFolderType.Trash);
				ImapProfile.Synchronize(drafts);

				// Appended without APPENDUID: the next synchronization finds it by its Message-ID.
				IMail mail = new MailParser(new MemoryStream(Encoding.UTF8.GetBytes(Message("Plain server", "x", "plain@example.org"))));
				drafts.MailItems.Add(new MailItem(mail, account, MailType.Draft, DateTime.UtcNow, null, null, null));
				ImapProfile.Synchronize(drafts);
				ImapProfile.Synchronize(drafts);
				Assert.Single(Items(drafts));

				// Copied without COPYUID: the same.
				drafts.MailItems.MoveToTrash(Items(drafts).Single());
				ImapProfile.Synchronize(trash);
				ImapProfile.Synchronize(trash);
				Assert.Empty(Items(drafts));
				Assert.Equal("Plain server", Items(trash).Single().Envelope.Subject);
				using (RawImap raw = this.Raw("i10"))
				{
					Assert.Empty(raw.Messages("Drafts"));
					Assert.Single(raw.Messages("Trash"));
				}

				// No forwarded command may end in " IDLE", which shows the client never tried IDLE
				// through this proxy.
				Assert.DoesNotContain(proxy.Commands, command => command.EndsWith(" IDLE", StringComparison.Ordinal));
				account.GoOffline();
			}
		}

		[Fact]
		public void TheSettingsPageShowsTheServerAndKeepsAChangedSpecialFolder()
		{
			// Reuses the user name of the first test. The page is read from the account's
			// configuration, not from the server.
			ImapAccount account = this.profile.CreateAccount("i1");
			using (MailClient.Accounts.OptionsControl page = account.CreateOptionsControl())
			{
				Assert.Equal("127.0.0.1", page.Controls.Find("text_Host", true).Single().Text);
				Assert.Equal(TestServers.ImapPort.ToString(), page.Controls.Find("text_Port", true).Single().Text);

				// The sent folder path is edited on the page, validated and confirmed with OK. It
				// should land in IMAPConfiguration, and the special folder path should become the
				// account folder path, a '/' and that name.
				page.Controls.Find("text_SentPath", true).Single().Text = "Sent Items";
				Assert.True(page.ValidateInput());
				page.Close(System.Windows.Forms.DialogResult.OK);
			}
			Assert.Equal("Sent Items", account.IMAPConfiguration.SentPath);
			Assert.Equal(account.AccountFolder.Path + "/Sent Items", account.GetSpecialFolderPath(SpecialFolderType.Sent));
		}
	}
}
