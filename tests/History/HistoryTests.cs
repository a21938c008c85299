/*
 * Checks what the communication and attachment histories list for a contact or an address, using
 * parsed messages filed into local folders with fixed dates. Each case runs inside
 * ProfileDomain.Run with a new profile, so its folders and contacts start empty. Load starts a
 * look-up and blocks until the history raises ListComplete; Items is then read directly. The
 * filter checks read Items straight after setting TypeFilter or TextFilter, with no further wait.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using MailClient.Contact;
using MailClient.IM;
using MailClient.Mail;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Contact;
using MailClient.Storage.Application.Mail;
using MailClient.Tests.Storage;
using MailClient.UI.History;
using Xunit;

namespace MailClient.Tests.History
{
    /// <summary>
    /// The communication and attachment histories of the sidebar, read from the store.
    /// </summary>
    public class HistoryTests
    {
        /// <summary>
        /// A single-part plain text message; from and to go into the headers as given, display name
        /// included.
        /// </summary>
        private static string Message(string from, string to, string subject)
        {
            return "From: " + from + "\r\nTo: " + to + "\r\nSubject: " + subject + "\r\n" +
                "Content-Type: text/plain; charset=utf-8\r\n\r\nText.\r\n";
        }

        /// <summary>
        /// Sent by Alice, with a text part and one PDF attachment named report.pdf in both its name
        /// and filename parameters.
        /// </summary>
        private const string MessageWithAttachment =
            "From: Alice <alice@example.org>\r\n" +
            "To: Bob <bob@example.org>\r\n" +
            "Subject: The report\r\n" +
            "MIME-Version: 1.0\r\n" +
            "Content-Type: multipart/mixed; boundary=\"b1\"\r\n" +
            "\r\n" +
            "--b1\r\n" +
            "Content-Type: text/plain; charset=utf-8\r\n" +
            "\r\n" +
            "Attached.\r\n" +
            "--b1\r\n" +
            "Content-Type: application/pdf; name=\"report.pdf\"\r\n" +
            "Content-Disposition: attachment; filename=\"report.pdf\"\r\n" +
            "Content-Transfer-Encoding: base64\r\n" +
            "\r\n" +
            "JVBERi0xLjQK\r\n" +
            "--b1--\r\n";

        [Fact]
        public void ContactHistoryListsTheMailsOfAllItsAddressesByDateAndFiltersThem()
        {
            ProfileDomain.Run(ProfileDomain.NewProfile(), CommunicationHistoryOfContact);
        }

        [Fact]
        public void AttachmentHistoryListsTheAttachmentsOfTheMailsWithAnAddress()
        {
            ProfileDomain.Run(ProfileDomain.NewProfile(), AttachmentHistoryOfAddress);
        }

        [Fact]
        public void ContactHistoryCompletesWhenItsChatStoreCannotBeRead()
        {
            ProfileDomain.Run(ProfileDomain.NewProfile(), CommunicationHistoryWithDamagedChatStore);
        }

        private static void Store(Folder folder, string message, int day)
        {
            MailParser mail = new MailParser(new MemoryStream(Encoding.ASCII.GetBytes(message)));
            // The date is 10:00 UTC on the given day of June 2021, so the day number alone sets
            // the order the history sorts by, whatever the order of the Store calls.
            folder.MailItems.Add(new MailItem(mail, new DateTime(2021, 6, day, 10, 0, 0, DateTimeKind.Utc), null, null, null));
        }

        /// <summary>
        /// Waits until the history has looked everything up.
        /// </summary>
        private static void Load<TItem>(BaseHistory<TItem> history, Action start)
        {
            ManualResetEvent complete = new ManualResetEvent(false);
            // The handler is attached before start runs, so a completion raised during the call
            // itself still sets the event.
            history.ListComplete += delegate { complete.Set(); };
            start();
            // A look-up that never completes fails the test after 30 seconds instead of hanging
            // it.
            Assert.True(complete.WaitOne(30000), "the history did not complete");
        }

        private static void CommunicationHistoryOfContact()
        {
            Folder inbox = Local.Root.CreateFolder(new Folder(FolderType.Mail, "Inbox"));
            Folder sent = Local.Root.CreateFolder(new Folder(FolderType.Mail, "Sent"));
            // Alice's mails are stored out of date order: Figures on day 1, Re: Figures on day 2,
            // Budget on day 3. Carol's Lunch on day 4 involves neither of Alice's addresses and
            // must not be listed.
            Store(inbox, Message("Alice <alice@work.example>", "Bob <bob@example.org>", "Budget"), 3);
            Store(sent, Message("Bob <bob@example.org>", "Alice <alice@example.org>", "Re: Figures"), 2);
            Store(inbox, Message("Alice <alice@example.org>", "Bob <bob@example.org>", "Figures"), 1);
            Store(inbox, Message("Carol <carol@example.org>", "Bob <bob@example.org>", "Lunch"), 4);

            ContactComposer alice = new ContactComposer(ContactType.Contact);
            alice.Name.FirstName = "Alice";
            alice.Emails.Add(new MailClient.Contact.ContactEmail(new MailAddress("Alice", "alice@example.org"), "EMAIL_1", "", true));
            // With this second address, Budget, sent from the work address, is found as well as
            // the mails that use the main one.
            alice.Emails.Add(new MailClient.Contact.ContactEmail(new MailAddress("Alice", "alice@work.example"), "EMAIL_2", "", false));
            Folder contacts = Local.Root.CreateFolder(new Folder(FolderType.Contact, "Contacts"));
            contacts.ContactItems.Add(new ContactItem(alice));
            ContactItem contact = contacts.ContactItems.Single();

            using (CommunicationHistory history = new CommunicationHistory())
            {
                Load(history, () => history.GetHistoryFor(contact));

                // Oldest first: the sidebar scrolls to the last row to show the newest.
                Assert.Equal(new[] { "Figures", "Re: Figures", "Budget" }, history.Items.Select(i => i.Message).ToArray());
                // Mails from Alice count as incoming, and the one Bob sent to her counts as
                // outgoing.
                Assert.Equal(new[] { HistoryItemDirection.Incoming, HistoryItemDirection.Outgoing, HistoryItemDirection.Incoming },
                    history.Items.Select(i => i.Direction).ToArray());
                Assert.All(history.Items, i => Assert.Equal(CommunicationHistoryItemType.Email, i.Type));

                // Filtering out incoming mail leaves only the one Bob sent.
                history.TypeFilter = CommunicationHistoryFilterOut.Incoming;
                Assert.Equal(new[] { "Re: Figures" }, history.Items.Select(i => i.Message).ToArray());

                history.TypeFilter = CommunicationHistoryFilterOut.Nothing;
                // The expected rows show the text filter ignores case: "FIG" finds both subjects
                // containing "Figures" and drops Budget.
                history.TextFilter = "FIG";
                Assert.Equal(new[] { "Figures", "Re: Figures" }, history.Items.Select(i => i.Message).ToArray());

                // Every item is an email, so filtering out email empties the list even with the
                // text filter still set.
                history.TypeFilter = CommunicationHistoryFilterOut.Email;
                Assert.Empty(history.Items);
            }
        }

        private static void CommunicationHistoryWithDamagedChatStore()
        {
            Folder inbox = Local.Root.CreateFolder(new Folder(FolderType.Mail, "Inbox"));
            Store(inbox, Message("Alice <alice@example.org>", "Bob <bob@example.org>", "Figures"), 1);

            ContactComposer alice = new ContactComposer(ContactType.Contact);
            alice.Name.FirstName = "Alice";
            alice.Emails.Add(new MailClient.Contact.ContactEmail(new MailAddress("Alice", "alice@example.org"), "EMAIL_1", "", true));
            // This Jabber entry makes the history look up chats as well, which is where the
            // damaged file is read.
            alice.InstantMessengers.Add(new MailClient.Contact.ContactIM("Alice", IMType.Jabber, "alice@example.org", "", "", null, OnlineStatus.Offline, "", "", null));
            Folder contacts = Local.Root.CreateFolder(new Folder(FolderType.Contact, "Contacts"));
            contacts.ContactItems.Add(new ContactItem(alice));
            // The chat look-up fails on this file; the mails are still listed.
            File.WriteAllText(ProfileDomain.Current + "im_data.dat", "Not a database.");

            using (CommunicationHistory history = new CommunicationHistory())
            {
                // Load asserts the completion, so this also checks that the failed chat look-up
                // still raises ListComplete.
                Load(history, () => history.GetHistoryFor(contacts.ContactItems.Single()));

                Assert.Equal(new[] { "Figures" }, history.Items.Select(i => i.Message).ToArray());
            }
        }

        private static void AttachmentHistoryOfAddress()
        {
            Folder inbox = Local.Root.CreateFolder(new Folder(FolderType.Mail, "Inbox"));
            // The first mail has no attachment, so only the second adds an item.
            Store(inbox, Message("Alice <alice@example.org>", "Bob <bob@example.org>", "No attachment"), 1);
            Store(inbox, MessageWithAttachment, 2);

            using (AttachmentHistory history = new AttachmentHistory())
            {
                // Alice is the sender of the attachment mail, so its item is incoming.
                Load(history, () => history.GetHistoryFor(new MailAddress("alice@example.org")));

                AttachmentHistoryItem item = Assert.Single(history.Items);
                Assert.Equal("report.pdf", item.Filename);
                Assert.Equal(HistoryItemDirection.Incoming, item.Direction);
                Assert.Equal("The report", item.Mail.Envelope.Subject);

                // Only incoming attachments were found, so filtering them out leaves nothing.
                history.TypeFilter = AttachmentHistoryFilterOut.Incoming;
                Assert.Empty(history.Items);
            }
        }
    }
}
