using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace MailClient.Importers.Wab
{
    /// <summary>
    /// The record index of a WAB file: one 8-byte entry per record (uint record id, uint offset of
    /// the record in the file), deleted records included. All records are read when the index is,
    /// so the file can be closed afterwards.
    /// </summary>
    internal class WABRecordIndex : IEnumerable<WABRecord>
    {
        private const int EntrySize = 8;

        private readonly UInt32 count;
        private readonly List<WABRecord> records;

        public WABRecordIndex(Stream stream, UInt32 offset, UInt32 count)
        {
            // The index must lie inside the file; a count beyond that is a damaged header.
            if (offset + (long)count * EntrySize > stream.Length)
                throw new InvalidDataException("The record index lies beyond the end of the address book.");

            this.count = count;

            BinaryReader reader = new BinaryReader(stream);
            stream.Seek(offset, SeekOrigin.Begin);
            uint[] recordOffsets = new uint[count];
            for (uint i = 0; i < count; i++)
            {
                reader.ReadUInt32();
                recordOffsets[i] = reader.ReadUInt32();
            }

            records = new List<WABRecord>((int)count);
            foreach (uint recordOffset in recordOffsets)
                records.Add(new WABRecord(stream, recordOffset));
        }

        /// <summary>
        /// The number of records in the index, deleted ones included.
        /// </summary>
        public UInt32 Count
        {
            get { return count; }
        }

        public IEnumerator<WABRecord> GetEnumerator()
        {
            return records.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
