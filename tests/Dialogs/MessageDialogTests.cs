/*
 * Checks the windows and actions the message view offers, working mostly on messages parsed from
 * literal text instead of stored mail. The source windows, the read receipt and the invitation
 * handling are called directly and their output text or MIME structure is inspected. The sending
 * test and the invitation test read the Outbox count of an account before and after, so the
 * invitation test adds an account of its own with a unique address and uses a fresh calendar
 * folder as its scheduling folder. The parse and read helpers turn text into a parsed mail and a
 * MIME part's content back into text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using MailClient.Accounts;
using MailClient.Contact;
using MailClient.Mail;
using MailClient.Schedule.Imip;
using MailClient.Schedule.Itip;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Contact;
using MailClient.Storage.Application.Mail;
using MailClient.UI.Forms;
using MailClient.UI.Schedule.Imip;
using Xunit;
using static MailClient.Tests.Dialogs.DialogSupport;

namespace MailClient.Tests.Dialogs
{
    /// <summary>
    /// What the message view offers: the source windows, the read receipt, the answers to an
    /// invitation.
    /// </summary>
    [Collection("Dialogs")]
    public class MessageDialogTests
    {
        /// <summary>
        /// The Message-ID and Disposition-Notification-To headers feed the receipt test: the
        /// receipt is addressed to the second and refers to the first.
        /// </summary>
        private const string Message =
            "From: Alice <alice@example.org>\r\n" +
            "To: Bob <bob@example.org>\r\n" +
            "Subject: Quarterly figures\r\n" +
            "Date: Tue, 1 Jun 2021 10:00:00 +0000\r\n" +
            "Message-ID: <q1@example.org>\r\n" +
            "Disposition-Notification-To: Alice <alice@example.org>\r\n" +
            "Content-Type: text/plain; charset=utf-8\r\n" +
            "\r\n" +
            "The turnover rose by seven percent.\r\n";

        /// <summary>
        /// Encodes the text as UTF-8 and hands it to MailParser, which serves as the IMail.
        /// </summary>
        private static IMail parse(string text)
        {
            return new MailParser(new MemoryStream(Encoding.UTF8.GetBytes(text)));
        }

        /// <summary>
        /// Disposes the part's content stream after reading it to its end as UTF-8.
        /// </summary>
        private static string read(IMimePart part)
        {
            using (Stream stream = part.ContentStream)
                return new StreamReader(stream, Encoding.UTF8).ReadToEnd();
        }

        [Fact]
        public void SourceWindowsShowHeaderSourceAndVCard()
        {
            IMail mail = parse(Message);
            using (formSource header = formSource.CreateMailHeaderView(mail))
            {
                string text = Find<TextBox>(header, "textSource").Text;
                Assert.Contains("Subject: Quarterly figures", text);
                // The header view must stop at the headers, so a word from the body must not show.
                Assert.DoesNotContain("turnover", text);
            }
            using (formSource source = formSource.CreateMailSourceView(mail))
                Assert.Contains("The turnover rose", Find<TextBox>(source, "textSource").Text);

            Folder folder = NewFolder(FolderType.Contact);
            ContactComposer carol = new ContactComposer(ContactType.Contact);
            carol.Name.FirstName = "Carol";
            carol.Name.LastName = "Smith";
            carol.Name.DisplayName = "Carol Smith";
            folder.ContactItems.Add(new ContactItem(carol));
            using (formSource card = formSource.CreateVCardView(folder.ContactItems.Single()))
            {
                string text = Find<TextBox>(card, "textSource").Text;
                Assert.StartsWith("BEGIN:VCARD", text);
                Assert.Contains("FN:Carol Smith", text);
            }
        }

        [Fact]
        public void SendWithoutARecipientWarnsAndKeepsTheWindowOpen()
        {
            // Called only for its side effect of setting up the profile before AccountManager is
            // used; the folder itself is not needed.
            NewFolder(FolderType.Mail);
            MailAccount account = AccountManager.Instance.DefaultLocalAccount;
            // The Outbox count before sending, so that the assertion below can show nothing was
            // queued.
            int queued = account.GetSpecialFolder(SpecialFolderType.Outbox).MailItems.Count;
            bool warned = false;

            using (formSendMail form = formSendMail.CreateNew(String.Empty, account))
            {
                form.Show();
                // Registered before the click, because the warning box is modal and PerformClick
                // does not return until the handler sets a DialogResult and so closes the box.
                Answer<Form>(box => { warned = true; box.DialogResult = DialogResult.OK; }, box => box.GetType().Name.Contains("MessageBox"));
                Find<ToolStrip>(form, "toolStrip").Items["buttonSend"].PerformClick();

                Assert.True(warned);
                Assert.True(form.Visible);
                Assert.Equal(queued, account.GetSpecialFolder(SpecialFolderType.Outbox).MailItems.Count);
                form.Close();
            }
        }

        [Fact]
        public void ReadReceiptReportsTheMessageAsDisplayedToWhoAskedForIt()
        {
            // The receipt is built from the original message and the address of the reader sending
            // it.
            ReceiptMail receipt = new ReceiptMail(parse(Message), new MailAddress("Bob", "bob@example.org"));

            Assert.Equal("alice@example.org", receipt.Envelope.To.Single().Address);
            Assert.Equal("bob@example.org", receipt.Envelope.From.Address);
            Assert.Equal("Read: Quarterly figures", receipt.Envelope.Subject);
            // The Message-ID is expected without its angle brackets here, but with them in the
            // Original-Message-ID field below.
            Assert.Equal("q1@example.org", receipt.Envelope.InReplyTo);

            IMimePart report = receipt.MimeStructure;
            Assert.Equal("multipart/report", report.ContentType.MediaType);
            Assert.Equal("disposition-notification", report.ContentType.Parameters["report-type"]);
            // The second subpart is expected to be the machine-readable notification.
            IMimePart notification = report.Subparts[1];
            Assert.Equal("message/disposition-notification", notification.ContentType.MediaType);
            string fields = read(notification);
            Assert.Contains("Final-Recipient: rfc822;bob@example.org", fields);
            Assert.Contains("Original-Message-ID: <q1@example.org>", fields);
            Assert.Contains("Disposition: manual-action/MDN-sent-manually; displayed", fields);
        }

        [Fact]
        public void AcceptingAnInvitationStoresTheEventAndQueuesTheReply()
        {
            string user = "bob-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.org";
            string uid = "invite-" + Guid.NewGuid().ToString("N") + "@example.org";
            Folder calendar = NewFolder(FolderType.Event);
            // A new account named after the unique user, so that the reply is queued in an Outbox
            // that no other test fills.
            MailAccountConfiguration configuration = new MailAccountConfiguration(user, "Bob", user, "", "", "", false, true);
            MailAccount account = (MailAccount)configuration.Account;
            AccountManager.Instance.Add(account);
            // Accepted events are expected to be stored in this folder, which the assertion on the
            // calendar checks.
            configuration.DefaultSchedulingFolder = calendar;

            // The ATTENDEE line names the account's own address with NEEDS-ACTION and RSVP, so the
            // account's user is the one asked to answer; the UID doubles as the Message-ID.
            IMail invitation = parse(
                "From: Alice <alice@example.org>\r\nTo: " + user + "\r\nSubject: Planning\r\n" +
                "Message-ID: <" + uid + ">\r\nMIME-Version: 1.0\r\n" +
                "Content-Type: text/calendar; charset=utf-8; method=REQUEST\r\n\r\n" +
                "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//test//EN\r\nMETHOD:REQUEST\r\n" +
                "BEGIN:VEVENT\r\nUID:" + uid + "\r\nDTSTAMP:20300101T000000Z\r\n" +
                "DTSTART:20300110T100000Z\r\nDTEND:20300110T110000Z\r\nSUMMARY:Planning\r\n" +
                "ORGANIZER;CN=Alice:mailto:alice@example.org\r\n" +
                "ATTENDEE;CN=Bob;PARTSTAT=NEEDS-ACTION;RSVP=TRUE:mailto:" + user + "\r\n" +
                "END:VEVENT\r\nEND:VCALENDAR\r\n");

            // Single checks that the invitation yields exactly one scheduling message for this
            // account.
            ItipMessage message = ImipProcessor.ProcessMessage(invitation.MimeStructure, invitation, account).Single();
            string html = ImipUserInterface.CreateHTMLUserInterface(message);
            Assert.Contains("Planning", html);
            string accept = "itip://" + uid + "/accept";
            Assert.Contains("href=\"" + accept + "\"", html);

            // Handles the link as if it had been clicked in the message view: the event is stored
            // and a reply is queued.
            ImipUserInterface.ProcessUserInterfaceAction(message, accept, invitation, account);

            Assert.Equal("Planning", calendar.EventItems.Single().Summary);
            MailItem reply = account.GetSpecialFolder(SpecialFolderType.Outbox).MailItems.Single();
            Assert.Equal("alice@example.org", reply.Envelope.To.Single().Address);
            // The reply is expected to carry its calendar data as one text/calendar part among its
            // subparts.
            IMimePart calendarPart = reply.MimeStructure.Subparts.Single(p => p.ContentType.MediaType == "text/calendar");
            string text = read(calendarPart);
            Assert.Contains("METHOD:REPLY", text);
            Assert.Contains("PARTSTAT=ACCEPTED", text);
        }
    }
}
