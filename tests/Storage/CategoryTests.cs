/*
 * Checks that categories on messages and on contacts are kept across profile runs. Store creates
 * an "Important" category, gives it to one of two messages and to a contact, and Check then reads
 * them back in a separate ProfileDomain.Run on the same profile.
 */
using System.IO;
using System.Linq;
using System.Text;
using MailClient.Categories;
using MailClient.Contact;
using MailClient.Mail;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Contact;
using MailClient.Storage.Application.Mail;
using MailClient.UI.Themes;
using Xunit;

namespace MailClient.Tests.Storage
{
    public class CategoryTests
    {
        [Fact]
        public void CategoriesOnMessagesAndContactsAreKeptAfterReopening()
        {
            string profile = ProfileDomain.NewProfile();
            // Store and Check run one after the other on the same profile path, so Check sees only
            // what Store saved.
            ProfileDomain.Run(profile, Store);
            ProfileDomain.Run(profile, Check);
        }

        private static void Store()
        {
            // The category manager is initialized before any category is added or looked up, here
            // and again in Check.
            CategoriesManager.Instance.Initialize();
            // The category is made for every parent type, which lets Check look it up under Email
            // and also lets it go on the contact.
            ICategory important = CategoriesManager.Instance.AddCategory("Important", ColorPreset.Default, new ParentTypeCollection(CategoryParentTypes.All));

            Folder inbox = Local.Root.CreateFolder(new Folder(FolderType.Mail, "Inbox"));
            inbox.MailItems.Add(new MailItem(new MailParser(new MemoryStream(Encoding.ASCII.GetBytes("From: a@example.org\r\nSubject: One\r\n\r\nx\r\n")))));
            inbox.MailItems.Add(new MailItem(new MailParser(new MemoryStream(Encoding.ASCII.GetBytes("From: b@example.org\r\nSubject: Two\r\n\r\ny\r\n")))));
            // Only the message "Two" gets the category, so Check can tell that it was not spread
            // to "One".
            inbox.MailItems.Single(m => m.Envelope.Subject == "Two").Categories.Add(important);

            Folder contacts = Local.Root.CreateFolder(new Folder(FolderType.Contact, "Contacts"));
            ContactComposer carol = new ContactComposer(ContactType.Contact);
            carol.Name.DisplayName = "Carol";
            contacts.ContactItems.Add(new ContactItem(carol));
            contacts.ContactItems.Single().Categories.Add(important);
        }

        private static void Check()
        {
            CategoriesManager.Instance.Initialize();
            // A null here means the category itself was not kept.
            ICategory important = CategoriesManager.Instance.GetCategory("Important", CategoryParentTypes.Email);
            Assert.NotNull(important);

            MailItem[] mails = Local.Get("Inbox").MailItems.ToArray();
            Assert.Equal(new[] { "Important" }, mails.Single(m => m.Envelope.Subject == "Two").Categories.Select(c => c.Name).ToArray());
            // "One" must have no categories, so a category given to one message is not found on
            // another.
            Assert.Empty(mails.Single(m => m.Envelope.Subject == "One").Categories);

            ContactItem carol = Local.Get("Contacts").ContactItems.Single();
            Assert.Equal(new[] { "Important" }, carol.Categories.Select(c => c.Name).ToArray());
        }
    }
}
