/*
 * Writes a folder tree on disk whose Inbox folder has a messages.tbb file holding two messages:
 * one with status 0x01 (deleted) and one with status 0x02 (read). It runs the importer named by
 * its type string into a new mail folder, then checks that only the read message arrives and that
 * it keeps its read flag. ProfileDomain.Run makes a fresh profile current before Import writes
 * under it.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using MailClient.Storage;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Mail;
using MailClient.Tests.Storage;
using Xunit;

namespace MailClient.Tests.Importers
{
    public class TheBatImportTests
    {
        [Fact]
        public void MessageBaseOfAFolderIsImportedWithoutItsDeletedMessage()
        {
            ProfileDomain.Run(ProfileDomain.NewProfile(), Import);
        }

        /// <summary>
        /// A message of a base: its 48-byte head (status 0x01 deleted, 0x02 read), then the message.
        /// </summary>
        private static void WriteMessage(BinaryWriter writer, uint id, uint status, string subject)
        {
            byte[] message = Encoding.ASCII.GetBytes("From: Alice <alice@example.org>\r\nTo: Bob <bob@example.org>\r\nSubject: " + subject +
                "\r\nDate: Tue, 1 Jun 2021 10:00:00 +0000\r\n\r\nHello.\r\n");
            // The head fields come in this order: a zero, the head length 48, the time in seconds
            // since the Unix epoch (matching the Date header), the id, the status and the message
            // length. Six 4-byte fields plus the 24 zero bytes at the end make the 48.
            writer.Write(0u);
            writer.Write(48u);
            writer.Write((uint)(new DateTime(2021, 6, 1, 10, 0, 0, DateTimeKind.Utc) - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds);
            writer.Write(id);
            writer.Write(status);
            writer.Write((uint)message.Length);
            writer.Write(new byte[24]);
            writer.Write(message);
        }

        private static void Import()
        {
            string bat = ProfileDomain.Current + "bat" + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(bat + "Inbox");
            using (BinaryWriter writer = new BinaryWriter(File.Create(bat + "Inbox" + Path.DirectorySeparatorChar + "messages.tbb")))
            {
                // The first message head starts after 3080 zero bytes, at offset 3080. The second
                // starts at 3080 + 48 + the first message's length.
                writer.Write(new byte[3080]);
                WriteMessage(writer, 1, 0x01, "Gone");
                WriteMessage(writer, 2, 0x02, "Welcome");
            }
            Folder target = Local.Root.CreateFolder(new Folder(FolderType.Mail, "The Bat"));

            ImportRun.Run(ImportRun.Create("MailClient.Importers.TheBat.TheBatImport", bat, target));

            // The Inbox directory becomes a subfolder of the same name. Single fails unless
            // exactly one message was imported, so the status 0x01 message must have been left
            // out.
            MailItem mail = ImportRun.Sub(target, "Inbox").MailItems.Single();
            Assert.Equal("Welcome", mail.Envelope.Subject);
            // Masking with HasBeenRead checks only that flag, so any other flags the importer sets
            // do not fail the test.
            Assert.Equal(MailFlags.HasBeenRead, mail.Flags & MailFlags.HasBeenRead);
        }
    }
}
