using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MailClient.Contact;
using MailClient.Mail;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Contact;
using MailClient.UI.Forms;
using Xunit;
using static MailClient.Tests.Dialogs.DialogSupport;

namespace MailClient.Tests.Dialogs
{
    /// <summary>
    /// The history windows the contact list opens for a contact: its messages, and the files
    /// they carried.
    /// </summary>
    [Collection("Dialogs")]
    public class HistoryDialogTests
    {
        private const string Report =
            "From: Fay <{0}>\r\nTo: Bob <bob@example.org>\r\nSubject: The report\r\nMIME-Version: 1.0\r\n" +
            "Content-Type: multipart/mixed; boundary=\"b1\"\r\n\r\n" +
            "--b1\r\nContent-Type: text/plain; charset=utf-8\r\n\r\nAttached.\r\n" +
            "--b1\r\nContent-Type: application/pdf; name=\"report.pdf\"\r\n" +
            "Content-Disposition: attachment; filename=\"report.pdf\"\r\nContent-Transfer-Encoding: base64\r\n\r\n" +
            "JVBERi0xLjQK\r\n--b1--\r\n";

        /// <summary>
        /// A contact with an address of its own, who sent a report and a note.
        /// </summary>
        private static ContactItem contactWithMail()
        {
            // As the start does: the histories hand what they find to the interface thread.
            MailClient.UI.Marshaling.Initialize();
            string address = "fay-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.org";
            Folder inbox = NewFolder(FolderType.Mail);
            AddMail(inbox, "Fay <" + address + ">", "Holiday plans");
            inbox.MailItems.Add(new MailClient.Storage.Application.Mail.MailItem(new MailParser(
                new System.IO.MemoryStream(System.Text.Encoding.ASCII.GetBytes(string.Format(Report, address))))));

            Folder contacts = NewFolder(FolderType.Contact);
            ContactComposer fay = new ContactComposer(ContactType.Contact);
            fay.Name.DisplayName = "Fay";
            fay.Emails.Add(new MailClient.Contact.ContactEmail(new MailAddress("Fay", address), "EMAIL_1", "", true));
            contacts.ContactItems.Add(new ContactItem(fay));
            return contacts.ContactItems.Single();
        }

        /// <summary>
        /// The rows of the window's list, once its history has been looked up.
        /// </summary>
        private static string[] rows(Form form, int column, int count)
        {
            form.Show();
            ListView list = form.Controls.OfType<ListView>().Single();
            for (int i = 0; i < 200 && list.Items.Count < count; i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            return list.Items.Cast<ListViewItem>().Select(row => row.SubItems[column].Text).ToArray();
        }

        [Fact]
        public void CommunicationHistoryListsTheMessagesOfTheContact()
        {
            using (formCommunicationHistory form = new formCommunicationHistory(contactWithMail()))
                Assert.Equal(new[] { "Holiday plans", "The report" }, rows(form, 1, 2).OrderBy(s => s).ToArray());
        }

        [Fact]
        public void AttachmentHistoryListsTheFilesTheContactSent()
        {
            using (formAttachmentHistory form = new formAttachmentHistory(contactWithMail()))
                Assert.Equal(new[] { "report.pdf" }, rows(form, 0, 1));
        }
    }
}
