/*
 * Exposes a folder record read from a stream at a given offset as typed properties. Each property
 * reads one numbered slot of an IndexedInfo built once in the constructor, either as a uint or as
 * a string.
 */
using System;
using System.IO;

namespace MailClient.Importers.Dbx
{
    class FolderInfo
    {
        public UInt32 Id
        {
            get { return indexedInfo.ToUint(0); }
        }

        public UInt32 Parent
        {
            get { return indexedInfo.ToUint(1); }
        }

        public String Name
        {
            get { return indexedInfo.ToString(2); }
        }

        public String FileName
        {
            get { return indexedInfo.ToString(3); }
        }

        public UInt32 Count 
        {
            get { return indexedInfo.ToUint(7); }
        }

        public UInt32 CountUnseen
        {
            get { return indexedInfo.ToUint(8); }
        }

        public String DataStore
        {
            get { return indexedInfo.ToString(5); }
        }

        /// <summary>
        /// The stream and offset go straight to IndexedInfo, and every property reads through that
        /// object rather than through the stream.
        /// </summary>
        internal FolderInfo(Stream inputStream, long offset)
        {
            this.indexedInfo = new IndexedInfo(inputStream, offset);
        }

        private readonly IndexedInfo indexedInfo;
    }
}
