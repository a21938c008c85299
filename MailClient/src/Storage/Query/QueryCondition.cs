using System;

namespace MailClient.Storage.Query
{
    /// <summary>
    /// Base of every condition of a query; <see cref="Db.QueryProcessor"/> turns a tree of
    /// conditions into an SQL WHERE clause.
    /// </summary>
    [Serializable]
    public abstract class QueryCondition
    {
        protected QueryCondition()
        {
        }
    }
}
