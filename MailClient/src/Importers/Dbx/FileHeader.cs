using System.IO;
using System.Runtime.InteropServices;

namespace MailClient.Importers.Dbx
{
    /// <summary>
    /// Header of the DBX file
    /// </summary>
    internal class FileHeader
    {
        private FileHeaderStruct buffer;

        public uint RootNodePtr
        {
            // Data holds 4-byte values, so index 57 is the value at byte offset 57 × 4 = 228 of
            // the header.
            get { return buffer.Data[57]; }
        }

        public uint Index2NodePtr
        {
            get { return buffer.Data[59]; }
        }

        /// <summary>
        /// Reads the structure of the Header and initializes buffer object
        /// </summary>
        /// <param name="inputStream">Stream of already opened input file to read the structure from</param>
        internal FileHeader(Stream inputStream)
        {
            // There is no seek here, so the stream must already be at the file's start. This reads
            // 2351 × 4 = 9404 bytes.
            var reader = new BinaryReader(inputStream);
            buffer = Utils.Utils.ReadStruct<FileHeaderStruct>(reader);
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct FileHeaderStruct
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2351)]
            internal uint[] Data;
        }
    }
}
