/*
 * Pairs an object id with an array of comparable key values, keeping an object's sort values
 * together with its id.
 */
using System;

namespace MailClient.Storage
{
    public struct SortKey
    {
        private ulong oid;
        private IComparable[] keys;

        public SortKey(ulong oid, IComparable[] keys)
        {
            this.oid = oid;
            this.keys = keys;
        }

        public ulong Oid { get { return oid; } }

        public IComparable[] Keys { get { return keys; } }
    }
}
