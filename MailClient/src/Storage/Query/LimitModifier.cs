using System;

namespace MailClient.Storage.Query
{
    /// <summary>
    /// Defines query modifier that limits the query to return defined amount of records.
    /// </summary>
    [Serializable]
    public class LimitModifier : QueryModifier
    {
        private int limit;
		private int offset;

        public int Limit
		{
			get { return this.limit; }
		}

		public int Offset
		{
			get { return this.offset; }
		}

        /// <summary>
        /// An offset of -1 stands for no offset.
        /// </summary>
        public LimitModifier(int limit)
        {
			this.limit = limit;
			this.offset = -1;
		}

		public LimitModifier(int limit, int offset)
        {
			this.limit = limit;
			this.offset = offset;
        }
    }
}
