/*
 * Serializable query modifier holding a row limit and an optional offset for a Query.
 */
using System;

namespace MailClient.Data.QueryObjects
{
    [Serializable]
    public class LimitModifier : QueryModifier
    {
        private int limit;
        private int offset;

        public int Limit
        {
            get { return limit; }
        }

        public int Offset
        {
            get { return offset; }
        }

        public LimitModifier(int limit)
        {
            this.limit = limit;
            // This constructor sets offset to -1, keeping it distinct from an explicit offset such
            // as 0.
            offset = -1;
        }

        public LimitModifier(int limit, int offset)
        {
            this.limit = limit;
            this.offset = offset;
        }
    }
}
