using System;
using System.IO;

namespace MailClient.Importers.Wab
{
    /// <summary>
    /// The header at the start of a Windows Address Book file. All numbers are little-endian.
    /// <code>
    /// 0x00  16 bytes  signature 9C CB CB 8D 13 75 D2 11 91 58 00 C0 4F 79 56 A4
    /// 0x10  uint      (unknown count)
    /// 0x14  uint      (unknown count)
    /// 0x18  6 table descriptors of 16 bytes: uint type, uint entry size, uint offset, uint entry count
    /// </code>
    /// The first table is the record index; the others index the display names, surnames, given
    /// names and e-mail addresses for searching and are not needed to read the contacts.
    /// </summary>
    internal class WABFileHeader
    {
        private static readonly byte[] Signature = { 0x9C, 0xCB, 0xCB, 0x8D, 0x13, 0x75, 0xD2, 0x11, 0x91, 0x58, 0x00, 0xC0, 0x4F, 0x79, 0x56, 0xA4 };

        private const int TableCount = 6;

        private readonly Stream stream;
        private readonly TableDescriptor[] tables;

        /// <summary>
        /// Reads the header from the start of the stream. A stream that does not start with the
        /// signature throws InvalidDataException.
        /// </summary>
        public WABFileHeader(Stream stream)
        {
            this.stream = stream;

            stream.Seek(0, SeekOrigin.Begin);
            BinaryReader reader = new BinaryReader(stream);

            byte[] signature = reader.ReadBytes(Signature.Length);
            if (signature.Length != Signature.Length)
                throw new InvalidDataException("The file is too short for a Windows Address Book.");
            for (int i = 0; i < Signature.Length; i++)
            {
                if (signature[i] != Signature[i])
                    throw new InvalidDataException("The file is not a Windows Address Book.");
            }

            reader.ReadUInt32();
            reader.ReadUInt32();

            tables = new TableDescriptor[TableCount];
            for (int i = 0; i < TableCount; i++)
            {
                tables[i].Type = reader.ReadUInt32();
                tables[i].EntrySize = reader.ReadUInt32();
                tables[i].Offset = reader.ReadUInt32();
                tables[i].Count = reader.ReadUInt32();
            }
        }

        /// <summary>
        /// Reads the record index and every record it points to; the stream is not needed
        /// afterwards.
        /// </summary>
        public WABRecordIndex RecordIndex
        {
            get { return new WABRecordIndex(stream, tables[0].Offset, tables[0].Count); }
        }

        private struct TableDescriptor
        {
            public uint Type;
            public uint EntrySize;
            public uint Offset;
            public uint Count;
        }
    }
}
