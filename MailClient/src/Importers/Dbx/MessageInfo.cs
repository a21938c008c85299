/*
 * Wraps a message record read from a stream at an offset, exposing its flags, received date and
 * message pointer as typed reads of numbered IndexedInfo slots.
 */
using System;
using System.IO;

namespace MailClient.Importers.Dbx
{
    class MessageInfo
    {
        public MessageFlags Flags
        {
            get { return (MessageFlags)indexedInfo.ToUint(1); }
        }

        public DateTime ReceivedDate
        {
            get { return indexedInfo.ToDateTime(18); }
        }

        public uint MessagePtr
        {
            get { return indexedInfo.ToUint(4); }
        }

        internal MessageInfo(Stream inputStream, long offset)
        {
            this.indexedInfo = new IndexedInfo(inputStream, offset);
        }

        /// <summary>
        /// Values are bits that combine. Flags casts the whole slot, so any set bits without a name
        /// here are still kept in the value.
        /// </summary>
        [Flags]
        public enum MessageFlags : int {
            Present    = 1,
            Submitted  = 8,
            Flagged    = 0x40, 
            Read       = 0x80,
            Last       = 65536,
            Received   = 131072
        }

        private readonly IndexedInfo indexedInfo;	
    }
}
