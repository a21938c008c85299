/*
 * Writes vCard 3.0 files under the current profile and imports them with the importer named by its
 * type string. A file at the root goes into the target folder, and a file in the work directory
 * goes into a work subfolder. The checks cover first and last names, mail addresses, phones, and
 * the purpose WORK_1 that TYPE=WORK produces for an address and a phone.
 */
using System.IO;
using System.Linq;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Contact;
using MailClient.Tests.Storage;
using Xunit;

namespace MailClient.Tests.Importers
{
    public class VcfImportTests
    {
        [Fact]
        public void CardsOfAFolderTreeGoIntoMatchingContactFolders()
        {
            ProfileDomain.Run(ProfileDomain.NewProfile(), Import);
        }

        private static void Import()
        {
            string cards = ProfileDomain.Current + "cards" + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(cards + "work");
            // One file holds two cards, so both must be read from the same file; only Ann's card
            // has a TEL line.
            File.WriteAllText(cards + "friends.vcf",
                "BEGIN:VCARD\r\nVERSION:3.0\r\nN:Lee;Ann;;;\r\nFN:Ann Lee\r\nEMAIL;TYPE=INTERNET:ann@example.org\r\nTEL;TYPE=CELL:+1 555 0100\r\nEND:VCARD\r\n" +
                "BEGIN:VCARD\r\nVERSION:3.0\r\nN:Brown;Bob;;;\r\nFN:Bob Brown\r\nEMAIL;TYPE=INTERNET:bob@example.org\r\nEND:VCARD\r\n");
            File.WriteAllText(cards + "work" + Path.DirectorySeparatorChar + "carl.vcf",
                "BEGIN:VCARD\r\nVERSION:3.0\r\nN:Jones;Carl;;;\r\nFN:Carl Jones\r\nEMAIL;TYPE=INTERNET:carl@example.org\r\nEND:VCARD\r\n");
            Folder folder = Local.Root.CreateFolder(new Folder(FolderType.Contact, "Contacts"));

            ImportRun.Run(ImportRun.Create("MailClient.Importers.Vcf.VcfImport", cards, folder, true, true));

            // Names are sorted because item order in the folder is not under test. Carl's absence
            // here shows the work directory's card did not land in the root folder.
            Assert.Equal(new[] { "Ann", "Bob" }, folder.ContactItems.Select(c => c.Name.FirstName).OrderBy(n => n).ToArray());
            ContactItem ann = folder.ContactItems.FindItemsByUinOrMail("ann@example.org").Single();
            Assert.Equal("Lee", ann.Name.LastName);
            // The TEL value keeps its spaces exactly as written.
            Assert.Equal("+1 555 0100", ann.Telephones.Single().Telephone);
            ContactItem carl = ImportRun.Sub(folder, "work").ContactItems.Single();
            Assert.Equal("carl@example.org", carl.Emails.Single().Email.Address);
        }

        [Fact]
        public void WorkTypesOfVCard30AreTheWorkAddressAndPhone()
        {
            ProfileDomain.Run(ProfileDomain.NewProfile(), ImportWork);
        }

        private static void ImportWork()
        {
            string cards = ProfileDomain.Current + "rfc2426" + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(cards);
            // The ADR value has seven semicolon-separated parts in the vCard 3.0 order, with only
            // street, city, postal code and country filled in.
            File.WriteAllText(cards + "dan.vcf", "BEGIN:VCARD\r\nVERSION:3.0\r\nN:Dale;Dan;;;\r\nFN:Dan Dale\r\n" +
                "ADR;TYPE=WORK:;;1 Main St;Springfield;;12345;USA\r\nTEL;TYPE=WORK:+1 555 0100\r\nEND:VCARD\r\n");
            Folder folder = Local.Root.CreateFolder(new Folder(FolderType.Contact, "Work cards"));

            ImportRun.Run(ImportRun.Create("MailClient.Importers.Vcf.VcfImport", cards, folder, true, true));

            ContactItem dan = folder.ContactItems.Single();
            // The TYPE=WORK parameter gives the purpose WORK_1 to both the address and the phone.
            Assert.Equal("WORK_1", dan.Addresses.Single().Purpose);
            Assert.Equal("WORK_1", dan.Telephones.Single().Purpose);
        }
    }
}
