/*
 * Bundles a condition with optional limit and order modifiers into a serializable query. Merge
 * combines two queries: two conditions are wrapped together in a BooleanQuery, while for limit and
 * order the first query's value is used and the second's is taken only when the first is null.
 */
using System;

namespace MailClient.Data.QueryObjects
{
    [Serializable]
    public class Query
    {
        private QueryCondition condition;
        private LimitModifier limitModifier;
        private OrderModifier orderModifier;

        public QueryCondition Condition
        {
            get { return condition; }
            set { condition = value; }
        }

        public LimitModifier Limit
        {
            get { return limitModifier; }
            set { limitModifier = value; }
        }

        public OrderModifier Order
        {
            get { return orderModifier; }
            set { orderModifier = value; }
        }

        /// <summary>
        /// This makes a shallow copy: the new query shares the source's condition and modifier
        /// objects.
        /// </summary>
        public Query(Query query)
        {
            condition = query.Condition;
            limitModifier = query.Limit;
            orderModifier = query.Order;
        }

        public Query(QueryCondition condition, LimitModifier limitModifier, OrderModifier orderModifier)
        {
            this.condition = condition;
            this.limitModifier = limitModifier;
            this.orderModifier = orderModifier;
        }

        /// <summary>
        /// Limit and order stay null.
        /// </summary>
        public Query(QueryCondition condition)
        {
            this.condition = condition;
        }

        public static Query Merge(Query a, Query b)
        {
            // If either query is null, a copy of the other is returned.
            if (a == null || b == null)
                return new Query(b ?? a);

            QueryCondition condition;
            // The BooleanQuery holds the original condition objects, not copies.
            if (a.Condition != null && b.Condition != null)
                condition = new BooleanQuery(true, new QueryCondition[] { a.Condition, b.Condition });
            else if (a.Condition != null)
                condition = a.Condition;
            else
                condition = b.Condition;

            LimitModifier limit;
            if (a.Limit != null)
                limit = a.Limit;
            else
                limit = b.Limit;

            OrderModifier order;
            if (a.Order != null)
                order = a.Order;
            else
                order = b.Order;

            return new Query(condition, limit, order);
        }
    }
}
