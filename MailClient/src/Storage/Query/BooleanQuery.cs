/*
 * Holds a list of query conditions together with a matchBoth flag, as a single condition that can
 * itself be nested in another query. The list constructor keeps the caller's list, while the
 * params constructor copies the array into a new list.
 */
using System;
using System.Collections.Generic;

namespace MailClient.Storage.Query
{
    [Serializable]
    public class BooleanQuery : QueryCondition
    {
        private List<QueryCondition> queries;
        private bool matchBoth;

        public List<QueryCondition> Queries
        {
            get { return queries; }
        }
        public bool MatchBoth
        {
            get { return matchBoth; }
        }

        public BooleanQuery(bool matchBoth, List<QueryCondition> queries)
            :base()
        {
            this.matchBoth = matchBoth;
            // The given list is stored, not copied, so later changes to it show through Queries.
            this.queries = queries;
        }

        public BooleanQuery(bool matchBoth, params QueryCondition[] queries)
        {
            this.matchBoth = matchBoth;
            this.queries = new List<QueryCondition>(queries);
        }
    }
}
