/*
 * Writes a directory of .eml files with one subdirectory, imports it into a new local folder, and
 * checks that the tree is kept and that the Mozilla status header becomes flags.
 */
using System.IO;
using System.Linq;
using MailClient.Storage;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Mail;
using MailClient.Tests.Storage;
using Xunit;

namespace MailClient.Tests.Importers
{
    public class EmlImportTests
    {
        [Fact]
        public void MessagesOfAFolderTreeKeepTheirFoldersAndMozillaMarks()
        {
            ProfileDomain.Run(ProfileDomain.NewProfile(), Import);
        }

        private static string Message(string subject, string status)
        {
            // The X-Mozilla-Status line is added only when a status is given, so a null status
            // gives a message with no marks at all.
            return "From: Alice <alice@example.org>\r\nTo: Bob <bob@example.org>\r\nSubject: " + subject + "\r\n" +
                "Date: Tue, 1 Jun 2021 10:00:00 +0000\r\n" + (status == null ? "" : "X-Mozilla-Status: " + status + "\r\n") +
                "Content-Type: text/plain; charset=utf-8\r\n\r\nHello.\r\n";
        }

        private static void Import()
        {
            // The trailing separator lets the files and the Archive directory be named by plain
            // concatenation.
            string mail = ProfileDomain.Current + "mail" + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(mail + "Archive");
            // 0005: read and flagged.
            File.WriteAllText(mail + "a.eml", Message("Figures", "0005"));
            File.WriteAllText(mail + "Archive" + Path.DirectorySeparatorChar + "b.eml", Message("Old news", null));
            Folder inbox = Local.Root.CreateFolder(new Folder(FolderType.Mail, "Imported"));

            ImportRun.Run(ImportRun.Create("MailClient.Importers.Eml.EmlImport", mail, inbox, true));

            MailItem figures = inbox.MailItems.Single();
            Assert.Equal("Figures", figures.Envelope.Subject);
            Assert.Equal(MailFlags.HasBeenRead | MailFlags.Flagged, figures.Flags & (MailFlags.HasBeenRead | MailFlags.Flagged));
            // The Archive directory is expected to become a subfolder of the target folder,
            // holding its own message.
            MailItem old = ImportRun.Sub(inbox, "Archive").MailItems.Single();
            Assert.Equal("Old news", old.Envelope.Subject);
            // With no status header, the message is expected to be unread.
            Assert.Equal(MailFlags.None, old.Flags & MailFlags.HasBeenRead);
        }
    }
}
