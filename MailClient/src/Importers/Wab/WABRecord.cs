using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace MailClient.Importers.Wab
{
    /// <summary>
    /// One record of a WAB file: a contact's MAPI properties, keyed by property id (the upper 16 bits
    /// of the property tag, such as 0x3001 for the display name). The record starts with a 32-byte
    /// head, then its properties:
    /// <code>
    /// 0x00  uint  record type (0 once the record is deleted)
    /// 0x0C  uint  record id
    /// 0x10  uint  number of properties
    /// 0x1C  uint  length of the property data that follows the head
    /// </code>
    /// A single-valued property is uint tag, uint length, the value; a multi-valued one (type bit
    /// 0x1000) is uint tag, uint value count, uint length, then each value as uint length and bytes.
    /// </summary>
    internal class WABRecord : IEnumerable<KeyValuePair<uint, Object>>
    {
        private const int HeadSize = 32;
        private const uint MultiValued = 0x1000;

        private readonly List<KeyValuePair<uint, Object>> properties;
        private readonly bool deleted;
        private readonly uint id;

        public WABRecord(Stream stream, uint offset)
        {
            if (offset + (long)HeadSize > stream.Length)
                throw new InvalidDataException("A record lies beyond the end of the address book.");

            BinaryReader reader = new BinaryReader(stream);
            stream.Seek(offset, SeekOrigin.Begin);
            uint type = reader.ReadUInt32();
            reader.ReadUInt32();
            reader.ReadUInt32();
            id = reader.ReadUInt32();
            uint count = reader.ReadUInt32();
            reader.ReadUInt32();
            reader.ReadUInt32();
            uint length = reader.ReadUInt32();

            deleted = type == 0;
            properties = new List<KeyValuePair<uint, Object>>();
            if (deleted)
                return;

            long end = offset + (long)HeadSize + length;
            if (end > stream.Length)
                throw new InvalidDataException("A record runs beyond the end of the address book.");

            for (uint i = 0; i < count && stream.Position + 8 <= end; i++)
            {
                uint tag = reader.ReadUInt32();
                uint propertyType = tag & 0xFFFF;
                Object value;
                if ((propertyType & MultiValued) != 0)
                {
                    uint values = reader.ReadUInt32();
                    uint size = reader.ReadUInt32();
                    if (stream.Position + size > end)
                        throw new InvalidDataException("A property runs beyond the end of its record.");
                    Object[] items = new Object[values];
                    long valuesEnd = stream.Position + size;
                    for (uint j = 0; j < values; j++)
                        items[j] = DecodeValue(propertyType & ~MultiValued, ReadBlock(reader, valuesEnd));
                    stream.Seek(valuesEnd, SeekOrigin.Begin);
                    value = items;
                }
                else
                {
                    value = DecodeValue(propertyType, ReadBlock(reader, end));
                }
                properties.Add(new KeyValuePair<uint, Object>(tag >> 16, value));
            }
        }

        /// <summary>
        /// Deleted records stay in the index; their properties are not read.
        /// </summary>
        public bool Deleted
        {
            get { return deleted; }
        }

        public uint Id
        {
            get { return id; }
        }

        public IEnumerator<KeyValuePair<uint, Object>> GetEnumerator()
        {
            return properties.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Reads a uint length and that many bytes, which must end by limit.
        /// </summary>
        private static byte[] ReadBlock(BinaryReader reader, long limit)
        {
            uint size = reader.ReadUInt32();
            if (reader.BaseStream.Position + size > limit)
                throw new InvalidDataException("A property runs beyond the end of its record.");
            return reader.ReadBytes((int)size);
        }

        /// <summary>
        /// Turns the bytes of a value into the .NET value of its MAPI type: strings (8-bit in the
        /// system code page, or UTF-16) without their terminating NUL, integers, booleans, times,
        /// GUIDs; anything else (binary) stays a byte array.
        /// </summary>
        private static Object DecodeValue(uint propertyType, byte[] data)
        {
            switch (propertyType)
            {
                case 0x001E: // PT_STRING8
                    return CutAtNul(Encoding.Default.GetString(data));
                case 0x001F: // PT_UNICODE
                    return CutAtNul(Encoding.Unicode.GetString(data));
                case 0x0002: // PT_I2
                    return data.Length >= 2 ? BitConverter.ToInt16(data, 0) : (Object)data;
                case 0x0003: // PT_LONG
                    return data.Length >= 4 ? BitConverter.ToInt32(data, 0) : (Object)data;
                case 0x000B: // PT_BOOLEAN
                    return data.Length >= 1 ? data[0] != 0 : (Object)data;
                case 0x0014: // PT_I8
                    return data.Length >= 8 ? BitConverter.ToInt64(data, 0) : (Object)data;
                case 0x0040: // PT_SYSTIME
                    if (data.Length < 8)
                        return data;
                    try
                    {
                        return DateTime.FromFileTimeUtc(BitConverter.ToInt64(data, 0));
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        return DateTime.MinValue;
                    }
                case 0x0048: // PT_CLSID
                    return data.Length == 16 ? new Guid(data) : (Object)data;
                default:
                    return data;
            }
        }

        private static string CutAtNul(string value)
        {
            int nul = value.IndexOf('\0');
            return nul < 0 ? value : value.Substring(0, nul);
        }
    }
}
