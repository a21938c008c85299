/*
 * Parses one indexed-info record at a given stream offset into a table of byte slices keyed by
 * small integer indexes. It reads a packed header, then one 32-bit entry per header count; each
 * entry either carries its value inline or gives an offset into the data area that follows the
 * entry table. Offset entries become slices that run from their own offset to the next offset
 * entry's offset, and the last one runs to BodyLength. ToString, ToUint and ToDateTime then decode
 * a slice by index, returning a fixed value when the index is absent.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Collections;
using System.IO;

using MailClient.Utils;

namespace MailClient.Importers.Dbx
{
    internal class IndexedInfo
    {
        #region ==[ Variables ]==============================================
        private IndexedInfoHeaderStruct buffer;
        private Hashtable indexedInfo;
        #endregion

        #region ==[ Construction ]===========================================
        internal IndexedInfo(Stream inputStream, long offset)
        {
            BinaryReader reader = new BinaryReader(inputStream);
            // Holds (index, offset) pairs in entry order; slice lengths come from consecutive
            // pairs, so offsets are expected to rise in that order.
            List<DictionaryEntry> arrOffsets = new List<DictionaryEntry>();
            indexedInfo = new Hashtable();

            inputStream.Seek(offset, SeekOrigin.Begin);

            buffer = MailClient.Utils.Utils.ReadStruct<IndexedInfoHeaderStruct>(reader);

            for (int i = 0; i < buffer.Entries; i++)
            {
                uint value = reader.ReadUInt32();

                // Bit 7 marks an inline value, the low 7 bits are the index and the upper 24 bits
                // are the value or offset; e.g. 0x00012385 gives isValue true, idx 5, val 0x123.
                bool isValue = (value & 0x00000080) == 0x00000080;
                uint idx = value & 0x7F;
                long val = value >> 8;

                // Hashtable.Add throws if the same index appears twice, including once inline and
                // once as an offset.
                if (isValue)
                    indexedInfo.Add((int)idx, BitConverter.GetBytes((int)val));
                else
                    arrOffsets.Add(new DictionaryEntry((int)idx, val));
            }

            // Sentinel end marker so the last real offset entry gets a length; its own key is
            // never stored because the slice loop stops one short of the end.
            arrOffsets.Add(new DictionaryEntry((byte)0xFF, (long)buffer.BodyLength));

            // The data area starts after the 12-byte packed header and the entry table of 4 bytes
            // per entry.
            long dataStart = offset + Marshal.SizeOf(buffer) + buffer.Entries * 4;
            long streamLength = inputStream.Length;

            for (int i = 0; i < arrOffsets.Count - 1; i++)
            {
                DictionaryEntry entry1 = arrOffsets[i];
                DictionaryEntry entry2 = arrOffsets[i + 1];

                long start = (long)entry1.Value;
                long end = (long)entry2.Value;

                // A slice that runs backwards, past the body, past the end of the stream or beyond
                // an int-sized read is skipped, so its index is simply absent.
                if (end < start || end > buffer.BodyLength || dataStart + end > streamLength || end - start > int.MaxValue)
                    continue;

                inputStream.Seek(dataStart + start, SeekOrigin.Begin);
                indexedInfo.Add(entry1.Key, reader.ReadBytes((int)(end - start)));
            }
        }
        #endregion

        #region ==[ Methods ]=================================================
        /// <summary>
        /// Decodes with the system default code page and cuts at the first NUL; an absent index
        /// gives an empty string.
        /// </summary>
        internal string ToString(int index)
        {
            byte[] value = (byte[])indexedInfo[index];
            if (value == null)
                return String.Empty;

            string str = Encoding.Default.GetString(value);
            int terminator = str.IndexOf('\0');
            return terminator < 0 ? str : str.Substring(0, terminator);
        }

        /// <summary>
        /// Assembles a little-endian value from the first four bytes; an absent or shorter slice
        /// yields uint.MaxValue.
        /// </summary>
        internal uint ToUint(int index)
        {
            byte[] value = (byte[])indexedInfo[index];

            if (value == null || value.Length < 4)
                return uint.MaxValue;

            return (uint)value[0] + ((uint)value[1] << 8) + ((uint)value[2] << 16) + ((uint)value[3] << 24);
        }
        /// <summary>
        /// Reads eight little-endian bytes as a UTC FILETIME; inline entries hold only 4 bytes, so
        /// they give DateTime.MaxValue, as an absent index does.
        /// </summary>
        internal DateTime ToDateTime(int index)
        {
            byte[] value = (byte[])indexedInfo[index];

            if (value == null || value.Length < 8)
                return DateTime.MaxValue;

            try
            {
                return DateTime.FromFileTimeUtc((value[0] + ((long)value[1] << 8) + ((long)value[2] << 16) + ((long)value[3] << 24)) |
                    ((value[4] + ((long)value[5] << 8) + ((long)value[6] << 16) + ((long)value[7] << 24)) << 32));
            }
            catch (ArgumentOutOfRangeException)
            {
                // throws this exception when the filetime is out of range
                return DateTime.MinValue;
            }
        }
        #endregion

        #region ==[ Structures ]===========================================
        /// <summary>
        /// Pack = 1 keeps the fields back to back, so Marshal.SizeOf is 12, the size used to locate
        /// the entry table.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct IndexedInfoHeaderStruct
        {
            public uint ObjectMarker;
            public uint BodyLength;
            public ushort Length;
            /// <summary>
            /// A byte, so a record has at most 255 entries.
            /// </summary>
            public byte Entries;
            public byte Changes;
        }
        #endregion
    }
}
