using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MailClient.Importers;
using MailClient.Storage;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Mail;
using MailClient.Tests.Storage;
using Xunit;

namespace MailClient.Tests.Importers
{
    public class DbxImportTests
    {
        [Fact]
        public void InboxOfAnOutlookExpressStoreIsImportedWithoutItsDeletedMessage()
        {
            ProfileDomain.Run(ProfileDomain.NewProfile(), Import);
        }

        private static void Import()
        {
            string store = ProfileDomain.Current + "oe" + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(store);
            DbxWriter.WriteStore(store);

            IImporterJob importer = ImportRun.Create("MailClient.Importers.Dbx.Importer", store);
            // Every folder is chosen, as the import menu does.
            IList chosen = (IList)importer.GetType().GetField("ImportFolders").GetValue(importer);
            Stack<object> pending = new Stack<object>(((IEnumerable)importer.GetType().GetField("RootFolders").GetValue(importer)).Cast<object>());
            while (pending.Count > 0)
            {
                object folder = pending.Pop();
                chosen.Add(folder);
                foreach (object subfolder in (IEnumerable)folder.GetType().GetProperty("Subfolders").GetValue(folder))
                    pending.Push(subfolder);
            }

            ImportRun.Run(importer);

            Folder inbox = ImportRun.Sub(ImportRun.Sub(Folder.TopFolder, "Local Folders"), "Inbox");
            MailItem mail = inbox.MailItems.Single();
            Assert.Equal("Welcome", mail.Envelope.Subject);
            Assert.Equal(MailType.Received, mail.Type);
            Assert.Equal(MailFlags.HasBeenRead, mail.Flags & MailFlags.HasBeenRead);
            Assert.Equal(new DateTime(2021, 6, 1, 10, 0, 0, DateTimeKind.Utc), mail.ReceivedDate.ToUniversalTime());
        }
    }

    /// <summary>
    /// Writes an Outlook Express store as the reader of MailClient.Importers.Dbx reads it: a
    /// folders.dbx whose tree lists the local store's root and its Inbox, and Inbox.dbx with one
    /// message and one deleted message.
    /// </summary>
    internal static class DbxWriter
    {
        private const int HeaderLength = 2351 * 4;

        private const uint Present = 1, Read = 0x80, Received = 0x20000;

        public static void WriteStore(string folder)
        {
            using (BinaryWriter writer = new BinaryWriter(File.Create(folder + "folders.dbx")))
            {
                writer.Write(new byte[HeaderLength]);
                long root = Record(writer, new Dictionary<int, object> { { 0, 0u }, { 2, "Local Folders" }, { 5, "LocalStore" } });
                long inbox = Record(writer, new Dictionary<int, object> { { 0, 1u }, { 1, 0u }, { 2, "Inbox" }, { 3, "Inbox.dbx" }, { 5, "LocalStore" }, { 7, 2u } });
                long tree = Tree(writer, root, inbox);
                Header(writer, 59, tree);
            }

            using (BinaryWriter writer = new BinaryWriter(File.Create(folder + "Inbox.dbx")))
            {
                writer.Write(new byte[HeaderLength]);
                long welcome = Message(writer, "Welcome");
                long gone = Message(writer, "Gone");
                byte[] date = BitConverter.GetBytes(new DateTime(2021, 6, 1, 10, 0, 0, DateTimeKind.Utc).ToFileTimeUtc());
                long first = Record(writer, new Dictionary<int, object> { { 1, Present | Read | Received }, { 4, (uint)welcome }, { 18, date } });
                long second = Record(writer, new Dictionary<int, object> { { 1, Received }, { 4, (uint)gone }, { 18, date } });
                long tree = Tree(writer, first, second);
                Header(writer, 57, tree);
            }
        }

        private static void Header(BinaryWriter writer, int slot, long value)
        {
            writer.Seek(slot * 4, SeekOrigin.Begin);
            writer.Write((uint)value);
        }

        /// <summary>
        /// An indexed record: numbers below 2^24 inline in their entry, strings and byte arrays in
        /// the data area.
        /// </summary>
        private static long Record(BinaryWriter writer, Dictionary<int, object> slots)
        {
            long offset = writer.BaseStream.Position;
            List<uint> entries = new List<uint>();
            MemoryStream data = new MemoryStream();
            foreach (KeyValuePair<int, object> slot in slots)
            {
                if (slot.Value is uint)
                {
                    entries.Add(((uint)slot.Value << 8) | 0x80 | (uint)slot.Key);
                    continue;
                }
                byte[] bytes = slot.Value as byte[] ?? Encoding.ASCII.GetBytes((string)slot.Value + "\0");
                entries.Add(((uint)data.Length << 8) | (uint)slot.Key);
                data.Write(bytes, 0, bytes.Length);
            }
            writer.Write(0u);
            writer.Write((uint)data.Length);
            writer.Write((ushort)0);
            writer.Write((byte)entries.Count);
            writer.Write((byte)0);
            foreach (uint entry in entries)
                writer.Write(entry);
            writer.Write(data.ToArray());
            return offset;
        }

        private static long Tree(BinaryWriter writer, params long[] values)
        {
            long offset = writer.BaseStream.Position;
            writer.Write((uint)offset);
            writer.Write(0u);
            writer.Write(0u);
            writer.Write(0u);
            writer.Write((byte)0);
            writer.Write((byte)values.Length);
            writer.Write((ushort)0);
            writer.Write((uint)values.Length);
            foreach (long value in values)
            {
                writer.Write((uint)value);
                writer.Write(0u);
                writer.Write(0u);
            }
            return offset;
        }

        private static long Message(BinaryWriter writer, string subject)
        {
            byte[] body = Encoding.ASCII.GetBytes("From: Alice <alice@example.org>\r\nTo: Bob <bob@example.org>\r\nSubject: " + subject +
                "\r\nDate: Tue, 1 Jun 2021 10:00:00 +0000\r\n\r\nHello.\r\n");
            long offset = writer.BaseStream.Position;
            writer.Write((uint)offset);
            writer.Write((uint)body.Length);
            writer.Write((uint)body.Length);
            writer.Write(0u);
            writer.Write(body);
            return offset;
        }
    }
}
