using System;

namespace MailClient.Storage.Query
{
    /// <summary>
    /// Defines a query condition that matches where its base condition does not.
    /// </summary>
    [Serializable]
    public class NotQuery : QueryCondition
    {
        private QueryCondition baseQuery;

        /// <summary>
        /// Gets the negated condition.
        /// </summary>
        public QueryCondition BaseQuery
        {
            get { return baseQuery; }
        }

        public NotQuery(QueryCondition baseQuery)
        {
            this.baseQuery = baseQuery;
        }
    }
}
