/*
 * Puts one group and one member contact into ContactsService, imports them for the local account,
 * and checks where the contact lands and how its fields are mapped.
 */
using System.Linq;
using Google.GData.Client;
using Google.GData.Contacts;
using Google.GData.Extensions;
using MailClient.Accounts;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Contact;
using MailClient.Tests.Storage;
using Xunit;

namespace MailClient.Tests.Importers
{
    public class GoogleContactsImportTests
    {
        [Fact]
        public void ContactsGoIntoTheFolderOfTheirGroup()
        {
            ProfileDomain.Run(ProfileDomain.NewProfile(), Import);
        }

        private static void Import()
        {
            // The contacts service (a stand-in: the real one is gone) holds one group and a contact in it.
            GroupEntry friends = new GroupEntry();
            friends.Title = new AtomTextConstruct("System Group: Friends");
            // The group's self link uses the full projection while the membership below points at
            // base; both end in the same id 6, and the test expects the two to be matched.
            friends.SelfUri = new AtomUri("https://www.google.com/m8/feeds/groups/ann%40example.org/full/6");
            ContactsService.Groups.Add(friends);
            ContactEntry entry = new ContactEntry();
            entry.Title = new AtomTextConstruct("Ann Marie Lee");
            entry.Emails.Add(new EMail { Address = "ann@example.org", Primary = true });
            entry.Phonenumbers.Add(new PhoneNumber { Value = "+1 555 0100", Rel = "http://schemas.google.com/g/2005#mobile" });
            entry.GroupMembership.Add(new GroupMembership { HRef = "https://www.google.com/m8/feeds/groups/ann%40example.org/base/6" });
            ContactsService.Contacts.Add(entry);

            ImportRun.Run(ImportRun.Create("MailClient.Importers.Google.GoogleContactsImport", (IAccount)Local.Account));

            Folder contacts = AccountManager.Instance.FallbackMailAccount.GetSpecialFolder(SpecialFolderType.DefaultContacts);
            // The System Group: prefix of the group title is expected to be dropped, leaving a
            // Friends folder under a Google folder of the fallback account's contacts.
            ContactItem ann = ImportRun.Sub(ImportRun.Sub(contacts, "Google"), "Friends").ContactItems.Single();
            // The three-word title is expected to be split into first, middle and last name.
            Assert.Equal(new[] { "Ann", "Marie", "Lee" }, new[] { ann.Name.FirstName, ann.Name.MiddleName, ann.Name.LastName });
            Assert.Equal("ann@example.org", ann.Emails.Single().Email.Address);
            // The mobile rel is expected to map to the purpose CELL_1.
            Assert.Equal("CELL_1", ann.Telephones.Single().Purpose);
        }
    }
}
