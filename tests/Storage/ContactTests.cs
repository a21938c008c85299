/*
 * Checks that a contact with several email addresses, a phone and a postal address is kept across
 * profile runs. Store saves two contacts, and Check, run later on the same profile, reads their
 * fields back and looks them up by email.
 */
using System.Linq;
using MailClient.Contact;
using MailClient.Mail;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Contact;
using Xunit;

namespace MailClient.Tests.Storage
{
    public class ContactTests
    {
        [Fact]
        public void ContactWithEmailsPhonesAndAddressesIsFoundByEmailAfterReopening()
        {
            string profile = ProfileDomain.NewProfile();
            // Check runs in its own ProfileDomain.Run after Store, so it reads only what was
            // stored.
            ProfileDomain.Run(profile, Store);
            ProfileDomain.Run(profile, Check);
        }

        private static ContactComposer Compose(string first, string last, params string[] emails)
        {
            ContactComposer contact = new ContactComposer(ContactType.Contact);
            contact.Name.FirstName = first;
            contact.Name.LastName = last;
            contact.Name.DisplayName = first + " " + last;
            for (int i = 0; i < emails.Length; i++)
                contact.Emails.Add(new MailClient.Contact.ContactEmail(new MailAddress(first + " " + last, emails[i]), "EMAIL_" + (i + 1), "", i == 0));
            return contact;
        }

        private static void Store()
        {
            Folder folder = Local.Root.CreateFolder(new Folder(FolderType.Contact, "Contacts"));

            ContactComposer carol = Compose("Carol", "Smith", "carol@example.org", "carol.smith@work.example");
            // The phone is stored with the purpose CELL_1, which Check reads back.
            carol.Telephones.Add(new MailClient.Contact.ContactTelephone("", "+1 555 0100", "", "CELL_1", "", true));
            carol.Addresses.Add(new MailClient.Contact.ContactAddress("Carol Smith", "1 Main Street", "Springfield", "", "USA", "12345", "HOME", "", "", true));
            folder.ContactItems.Add(new ContactItem(carol));
            folder.ContactItems.Add(new ContactItem(Compose("Dan", "Brown", "dan@example.org")));
        }

        private static void Check()
        {
            Folder folder = Local.Get("Contacts");
            // Both contacts must be there: Carol with two addresses, and Dan with one.
            Assert.Equal(2, folder.ContactItems.Count);

            // Carol is looked up by her second address, so the lookup must search all of a
            // contact's emails, not only the first.
            ContactItem carol = folder.ContactItems.FindItemsByUinOrMail("carol.smith@work.example").Single();
            Assert.Equal("Carol", carol.Name.FirstName);
            // The addresses must come back in the order they were added.
            Assert.Equal(new[] { "carol@example.org", "carol.smith@work.example" }, carol.Emails.Select(e => e.Email.Address).ToArray());
            IContactTelephone phone = carol.Telephones.Single();
            Assert.Equal("+1 555 0100", phone.Telephone);
            Assert.Equal("CELL_1", phone.Purpose);
            IContactAddress address = carol.Addresses.Single();
            Assert.Equal("Springfield", address.City);
            Assert.Equal("12345", address.Zip);

            Assert.Equal("Dan", folder.ContactItems.FindItemsByUinOrMail("dan@example.org").Single().Name.FirstName);
            // An address that no contact has returns an empty result rather than an error.
            Assert.Empty(folder.ContactItems.FindItemsByUinOrMail("nobody@example.org"));
        }
    }
}
