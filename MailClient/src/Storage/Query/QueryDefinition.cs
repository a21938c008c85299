using System;

namespace MailClient.Storage.Query
{
    /// <summary>
    /// Defines a query that can be sent to a repository.
    /// </summary>
    [Serializable]
    public class QueryDefinition
    {
        /// <summary>
        /// Gets or sets the query. Can be null.
        /// </summary>
        private QueryCondition condition;

        /// <summary>
        /// Gets or sets the limit query. Can be null.
        /// </summary>
        private LimitModifier limitModifier;

        /// <summary>
        /// Gets or sets the order query. Can be null.
        /// </summary>
        private OrderModifier orderModifier;
        public QueryCondition Condition
        {
            get { return this.condition; }
            set { this.condition = value; }
        }

        public LimitModifier Limit
        {
            get { return this.limitModifier; }
            set { this.limitModifier = value; }
        }

        public OrderModifier Order
        {
            get { return this.orderModifier; }
            set { this.orderModifier = value; }
        }

        public QueryDefinition(QueryDefinition query)
        {
            this.condition = query.Condition;
            this.limitModifier = query.Limit;
            this.orderModifier = query.Order;
        }

        public QueryDefinition(QueryCondition condition, LimitModifier limitModifier, OrderModifier orderModifier)
        {
            this.condition = condition;
            this.limitModifier = limitModifier;
            this.orderModifier = orderModifier;
        }

        public QueryDefinition(QueryCondition condition)
        {
            this.condition = condition;
        }

        public static QueryDefinition Merge(QueryDefinition a, QueryDefinition b)
        {
            // When one side is null, the result is a copy of the other side; both null give null
            // (no restriction).
            if (a == null || b == null) return (b ?? a) == null ? null : new QueryDefinition(b ?? a);

            QueryCondition condition;
            // Both conditions are kept and combined with BooleanQuery(true, ...); limit and order
            // are not combined, and a's value wins when both are set.
            if (a.Condition != null && b.Condition != null)
                condition = new BooleanQuery(true, a.Condition, b.Condition);
            else
                condition = (a.Condition != null) ? a.Condition : b.Condition;

            LimitModifier limit = (a.Limit != null) ? a.Limit : b.Limit;

            OrderModifier order = (a.Order != null) ? a.Order : b.Order;

            return new QueryDefinition(condition, limit, order);
        }
    }
}
