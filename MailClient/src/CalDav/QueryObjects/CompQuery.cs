using MailClient.Storage.Query;

namespace MailClient.CalDav.QueryObjects
{
    public class CompQuery : QueryCondition
    {
        private QueryCondition innerQuery;
        private string name;
        /// <summary>
        /// Gets the inner query.
        /// </summary>
        /// <value>The inner query.</value>
        public QueryCondition InnerQuery
        {
            get { return this.innerQuery; }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get { return this.name; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="CompQuery"/> class.
        /// </summary>
        /// <param name="innerQuery">The inner query.</param>
        /// <param name="name">The name.</param>
        public CompQuery(QueryCondition innerQuery, string name)
        {
            this.innerQuery = innerQuery;
            this.name = name;
        }
    }
}
