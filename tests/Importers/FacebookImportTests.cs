/*
 * Stores one received mail in a local Inbox and imports one Facebook friend who has no address. It
 * then checks that the friend's contact takes the sender's address, found by matching the display
 * name.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Facebook.API;
using Facebook.Entity;
using MailClient.Accounts;
using MailClient.Mail;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Contact;
using MailClient.Storage.Application.Mail;
using MailClient.Tests.Storage;
using Xunit;

namespace MailClient.Tests.Importers
{
    public class FacebookImportTests
    {
        [Fact]
        public void FriendGetsTheAddressOfStoredMailFromTheSameName()
        {
            ProfileDomain.Run(ProfileDomain.NewProfile(), Import);
        }

        private static void Import()
        {
            Folder inbox = Local.Root.CreateFolder(new Folder(FolderType.Mail, "Inbox"));
            inbox.MailItems.Add(new MailItem(new MailParser(new MemoryStream(Encoding.ASCII.GetBytes(
                "From: Ann Lee <ann@example.org>\r\nTo: Bob <bob@example.org>\r\nSubject: Hello\r\nDate: Tue, 1 Jun 2021 10:00:00 +0000\r\n\r\nHi.\r\n")))));
            // The User gets no e-mail, so the address asserted below can only come from the stored
            // mail's From header.
            User ann = new User { Name = "Ann Lee", FirstName = "Ann", LastName = "Lee", Sex = Gender.Female, Picture = new Bitmap(8, 8) };

            ImportRun.Run(ImportRun.Create("MailClient.Importers.Facebook.FacebookImport", new FacebookAPI(), new List<User> { ann }));

            Folder contacts = AccountManager.Instance.DefaultLocalAccount.GetSpecialFolder(SpecialFolderType.DefaultContacts);
            // The contact is expected in a Facebook subfolder of the default contacts folder, with
            // Facebook's gender mapped to the program's own Gender.
            ContactItem contact = ImportRun.Sub(contacts, "Facebook").ContactItems.Single();
            Assert.Equal("Ann Lee", contact.Name.DisplayName);
            Assert.Equal(MailClient.Contact.Gender.Female, contact.Gender);
            Assert.Equal("ann@example.org", contact.Emails.Single().Email.Address);
        }
    }
}
