using System;

namespace MailClient.Storage.Query
{
    /// <summary>
    /// A base class for modifiers that go along with queries.
    /// </summary>
	[Serializable]
    public class QueryModifier
    {
        /// <summary>
        /// Protected so that only derived modifiers can be created.
        /// </summary>
        protected QueryModifier()
        {
        }
    }

    /// <summary>
    /// A modifier used to affect the order in which query results are returned.
    /// </summary>
	[Serializable]
    public class OrderModifier : QueryModifier
    {
		private SortField[] fields;
        public SortField[] Fields
        {
            get { return fields; }
        }

        public OrderModifier(SortField field)
        {
			fields = new SortField[] { field };
        }

        /// <summary>
        /// The caller's array is kept as given, not copied, so later changes to it change the sort
        /// order.
        /// </summary>
        public OrderModifier(params SortField[] fields)
        {
            this.fields = fields;
        }
    }
}
