/*
 * Opens an address-book file once to read its header's record index, then enumerates that index.
 * Each record not flagged Deleted is turned into a contact through WABContact.ToContact.
 */
using MailClient.Contact;
using System;
using System.Collections.Generic;

namespace MailClient.Importers.Wab
{
    public class WABContactList : IEnumerable<IContact>
    {
        private WABRecordIndex index;

        /// <summary>
        /// The file stream is closed when the constructor returns, and only the index taken from
        /// the header is kept. A missing or unreadable file surfaces here as the stream
        /// constructor's exception.
        /// </summary>
        internal WABContactList(string fileName)
        {
            using (System.IO.FileStream stream = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
            {
                WABFileHeader fileHeader = new WABFileHeader(stream);
                index = fileHeader.RecordIndex;
            }
        }

        /// <summary>
        /// Read from the index as is; it is not counted from the enumerators, which skip Deleted
        /// records.
        /// </summary>
        public UInt32 Count
        {
            get { return index.Count; }
        }

        public IEnumerator<IContact> GetEnumerator()
        {
            // Lazy: each contact is built only when the caller advances the enumerator.
            foreach(WABRecord record in index)
            {
                if (!record.Deleted)
                    yield return WABContact.ToContact(record);
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            foreach (WABRecord record in index)
            {
                if (!record.Deleted)
                    yield return WABContact.ToContact(record);
            }
        }
    }
}
