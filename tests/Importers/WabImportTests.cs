/*
 * Writes a small address book file with WabWriter, imports it with the importer named by its type
 * string into a new contact folder, and checks the one live contact. It checks the names, a single
 * mail address, the mobile phone with purpose CELL_1, the city, and two home pages with purposes
 * URL_1 and URL_2. WabWriter lays out a header whose first table points at a record index, then
 * the index of id and offset pairs, then the records. Each record is a fixed head followed by tag,
 * length and value properties. Record, Property, Unicode and MultiValued build these byte arrays,
 * and Write places them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MailClient.Contact;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Contact;
using MailClient.Tests.Storage;
using Xunit;

namespace MailClient.Tests.Importers
{
    public class WabImportTests
    {
        [Fact]
        public void LiveContactsOfAnAddressBookAreImported()
        {
            ProfileDomain.Run(ProfileDomain.NewProfile(), Import);
        }

        private static void Import()
        {
            string file = ProfileDomain.Current + "contacts.wab";
            WabWriter.Write(file);
            Folder folder = Local.Root.CreateFolder(new Folder(FolderType.Contact, "Address book"));

            ImportRun.Run(ImportRun.Create("MailClient.Importers.Wab.WABImporter", file, folder));

            // Single shows that the record written with type 0 is left out.
            ContactItem ann = folder.ContactItems.Single();
            Assert.Equal("Ann Lee", ann.Name.DisplayName);
            Assert.Equal("Ann", ann.Name.FirstName);
            Assert.Equal("Lee", ann.Name.LastName);
            // Only one mail address arrives, even though the multi-valued property holds a second
            // one.
            Assert.Equal("ann@example.org", ann.Emails.Single().Email.Address);
            IContactTelephone mobile = ann.Telephones.Single();
            Assert.Equal("+1 555 0100", mobile.Telephone);
            Assert.Equal("CELL_1", mobile.Purpose);
            Assert.Equal("Springfield", ann.Addresses.Single().City);
        }

        [Fact]
        public void TheHomePagesOfAContactAreImportedAndItsNicknameIsNot()
        {
            ProfileDomain.Run(ProfileDomain.NewProfile(), ImportHomePages);
        }

        private static void ImportHomePages()
        {
            string file = ProfileDomain.Current + "contacts.wab";
            WabWriter.Write(file);
            Folder folder = Local.Root.CreateFolder(new Folder(FolderType.Contact, "Address book"));

            ImportRun.Run(ImportRun.Create("MailClient.Importers.Wab.WABImporter", file, folder));

            ContactItem ann = folder.ContactItems.Single();
            // The URIs are sorted so the check does not depend on their order. The nickname
            // written in the record must not show up here.
            Assert.Equal(new[] { "URL_1=http://ann.example.org/", "URL_2=http://work.example.org/" },
                ann.URIs.Select(u => u.Purpose + "=" + u.Url).OrderBy(u => u).ToArray());
        }
    }

    /// <summary>
    /// Writes a Windows Address Book as MailClient.Importers.Wab reads it: the header with the
    /// record index as first table, the index, and the records (a live one and a deleted one).
    /// </summary>
    internal static class WabWriter
    {
        private static readonly byte[] Signature = { 0x9C, 0xCB, 0xCB, 0x8D, 0x13, 0x75, 0xD2, 0x11, 0x91, 0x58, 0x00, 0xC0, 0x4F, 0x79, 0x56, 0xA4 };

        public static void Write(string file)
        {
            List<byte[]> records = new List<byte[]>
            {
                Record(1, 1,
                    Unicode(0x3001001F, "Ann Lee"), Unicode(0x3A06001F, "Ann"), Unicode(0x3A11001F, "Lee"),
                    // PR_OBJECT_TYPE (a number) and PR_CONTACT_EMAIL_ADDRESSES (several strings), which the
                    // contact does not take, lie between the fields it does.
                    Property(0x0FFE0003, BitConverter.GetBytes(6)),
                    MultiValued(0x8028101F, "ann@example.org", "ann.lee@example.org"),
                    Property(0x3003001E, Encoding.ASCII.GetBytes("ann@example.org\0")),
                    Unicode(0x3A1C001F, "+1 555 0100"), Unicode(0x3A59001F, "Springfield"),
                    // PR_NICKNAME, PR_PERSONAL_HOME_PAGE and PR_BUSINESS_HOME_PAGE.
                    Unicode(0x3A4F001F, "Annie"), Unicode(0x3A50001F, "http://ann.example.org/"), Unicode(0x3A51001F, "http://work.example.org/")),
                Record(0, 2, Unicode(0x3001001F, "Deleted Person"))
            };

            using (BinaryWriter writer = new BinaryWriter(File.Create(file)))
            {
                // The header is a 24-byte start (signature, record count, a zero) followed by six
                // 16-byte tables. So 0x18 + 6 × 16 = 120, and the index begins right after the
                // header.
                uint indexOffset = 0x18 + 6 * 16;
                writer.Write(Signature);
                writer.Write((uint)records.Count);
                writer.Write(0u);
                // The first table is four uints: 0xFA0, 8, the index offset and the entry count.
                // The other five tables stay zero.
                writer.Write(0xFA0u);
                writer.Write(8u);
                writer.Write(indexOffset);
                writer.Write((uint)records.Count);
                writer.Write(new byte[5 * 16]);

                // Each index entry is two uints. With two records, the first record starts at 120
                // + 2 × 8 = 136 and the second at 136 plus the first record's length.
                uint offset = indexOffset + (uint)records.Count * 8;
                for (int i = 0; i < records.Count; i++)
                {
                    // Index ids count from 1 and pair with each record's offset in list order.
                    writer.Write((uint)(i + 1));
                    writer.Write(offset);
                    offset += (uint)records[i].Length;
                }
                foreach (byte[] record in records)
                    writer.Write(record);
            }
        }

        /// <summary>
        /// A record head is eight uints (32 bytes): the type, two zeros, the id, the property
        /// count, two zeros, and the byte length of the properties that follow.
        /// </summary>
        private static byte[] Record(uint type, uint id, params byte[][] properties)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            byte[] data = properties.SelectMany(p => p).ToArray();
            writer.Write(type);
            writer.Write(0u);
            writer.Write(0u);
            writer.Write(id);
            writer.Write((uint)properties.Length);
            writer.Write(0u);
            writer.Write(0u);
            writer.Write((uint)data.Length);
            writer.Write(data);
            return stream.ToArray();
        }

        private static byte[] Property(uint tag, byte[] value)
        {
            // A single-valued property is its tag, its value's length in bytes, then the value.
            return BitConverter.GetBytes(tag).Concat(BitConverter.GetBytes((uint)value.Length)).Concat(value).ToArray();
        }

        private static byte[] Unicode(uint tag, string value)
        {
            // Strings are UTF-16LE with a terminating NUL that counts in the length; "Ann" becomes
            // 8 bytes.
            return Property(tag, Encoding.Unicode.GetBytes(value + "\0"));
        }

        private static byte[] MultiValued(uint tag, params string[] values)
        {
            // Each string is written as its own length followed by its NUL-terminated UTF-16LE
            // bytes. For the two addresses in Write, that is 4 + 32 + 4 + 40 = 80 bytes.
            byte[] data = values.SelectMany(v =>
            {
                byte[] bytes = Encoding.Unicode.GetBytes(v + "\0");
                return BitConverter.GetBytes((uint)bytes.Length).Concat(bytes);
            }).ToArray();
            // After its tag, a multi-valued property carries the value count and then the total
            // data length.
            return BitConverter.GetBytes(tag).Concat(BitConverter.GetBytes((uint)values.Length)).Concat(BitConverter.GetBytes((uint)data.Length)).Concat(data).ToArray();
        }
    }
}
