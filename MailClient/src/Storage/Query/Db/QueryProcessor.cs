/*
 * Turns query objects into SQL text: a condition tree becomes a WHERE-clause fragment, optionally
 * followed by ORDER BY, LIMIT and OFFSET. The condition overload recurses through AND/OR and NOT
 * nodes and renders leaf nodes (field, date, string list, integer list) directly. A null result
 * means a node could not be converted, and each parent decides how to treat that. An optional
 * callback is offered every node at every depth before the built-in rendering.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using MailClient.Db;

namespace MailClient.Storage.Query.Db
{
    /// <summary>
    /// QueryProcessor is a class that converts a Query object into a string
    /// </summary>
    public static class QueryProcessor
    {
        /// <summary>
        /// Return true and set processedQuery to take over a condition; return false to let the
        /// built-in rendering proceed. The callback is consulted before the type checks, so it can
        /// replace nested children as well as the root.
        /// </summary>
        public delegate Boolean ProcessFieldCallback(QueryCondition query, Object context, out String processedQuery);

        /// <summary>
        /// Converts a query into a string representing a WHERE clause in an SQL statement
        /// </summary>
        /// <param name="query">The query to convert into a statement</param>
        /// <returns>A string representing the statement</returns>
        public static String ConvertQuery(QueryDefinition query)
        {
            return ConvertQuery(query, null, null);
        }

        /// <summary>
        /// Converts a query into a string representing a WHERE clause in an SQL statement and callback for filter field
        /// </summary>
        /// <param name="query">The query to convert into a statement</param>
        /// <param name="fieldCallback">A callback for processing fields in filter</param>
        /// <param name="fieldContext">An object associated with the callback</param>
        /// <returns>A string representing the statement</returns>
        public static String ConvertQuery(QueryDefinition query, ProcessFieldCallback fieldCallback, Object fieldContext)
        {
            if (query == null)
                return null;

            // A null condition result gives an empty builder, which the checks below treat as
            // having no condition.
            StringBuilder stmt = new StringBuilder(ConvertQuery(query.Condition, fieldCallback, fieldContext));

            if (query.Order != null && query.Order.Fields.Length > 0)
            {
                // "1=1" keeps the text a valid condition before ORDER BY. Example: no condition,
                // one descending sort on date and a limit of 10 give "1=1 ORDER BY date DESC LIMIT
                // 10".
                if (stmt.Length == 0)
                    stmt.Append("1=1");

                stmt.Append(" ORDER BY ");
                foreach (SortField field in query.Order.Fields)
                {
                    // Expressions are inserted exactly as given, each followed by a comma.
                    stmt.AppendFormat("{0} {1},",
                        field.Expression, (field.Sort == SortField.SortOrder.Ascending ? "ASC" : "DESC")
                    );
                }
                // Drops the comma after the last field; the Length > 0 check above guarantees
                // there is at least one.
                stmt.Remove(stmt.Length - 1, 1);
            }

            if (query.Limit != null)
            {
                if (stmt.Length == 0)
                    stmt.Append("1=1");

                stmt.AppendFormat(" LIMIT {0}", query.Limit.Limit);
                // An offset of -1 means no OFFSET clause is written.
                if (query.Limit.Offset != -1)
                    stmt.AppendFormat(" OFFSET {0}", query.Limit.Offset);
            }

            // Returns null, not an empty string, when there is no condition, order or limit.
            return stmt.Length == 0 ? null : stmt.ToString();
        }

        /// <summary>
        /// Converts a query condition into a string representing a WHERE clause in an SQL statement and callback for filter field
        /// </summary>
        /// <param name="condition">The query to convert into a statement</param>
        /// <param name="fieldCallback">A callback for processing fields in filter</param>
        /// <param name="fieldContext">An object associated with the callback</param>
        /// <returns>A string representing the statement if successful; null otherwise</returns>
        public static String ConvertQuery(QueryCondition condition, ProcessFieldCallback fieldCallback, Object fieldContext)
        {
            if (condition == null)
                return null;

            String processedQuery;
            // The callback's text is returned as is, without the parentheses that built-in field
            // output gets.
            if (fieldCallback != null && fieldCallback(condition, fieldContext, out processedQuery))
                return processedQuery;

            if (condition is FieldQuery)
            {
                FieldQuery query = (FieldQuery)condition;

                // Field names are double-quoted as identifiers, and the whole comparison is
                // wrapped in parentheses.
                String res = "(\"" + query.Name + "\"";

                // Only Equal turns a null value into IS NULL. Example: name read, null value and
                // Equal give ("read"IS NULL).
                if (query.Value == null &&
                    query.Match == FieldQuery.QueryMatchType.Equal)
                {
                    res += "IS NULL)";
                }
                else if (query.Value is UInt32)
                {
                    // UInt32 values are written as bare numbers. Example: name flags, BitAnd and 4
                    // give ("flags" & 4).
                    res += GetQueryOperator(query) + ((UInt32)query.Value).ToString() + ")";
                }
                else
                {
                    // Insert query operator type and operand
                    res += GetQueryOperator(query) + GetQueryOperand(query) + ")";
                }
                return res;
            }
            else if (condition is BooleanQuery)
            {
                BooleanQuery query = (BooleanQuery)condition;

                List<String> components = new List<String>();
                foreach (QueryCondition childCondition in query.Queries)
                {
                    // Each child is converted with the same callback and context as its parent.
                    String childProcessedQuery = ConvertQuery(childCondition, fieldCallback, fieldContext);
                    if (childProcessedQuery != null)
                        components.Add(childProcessedQuery);
                }

                if (query.MatchBoth)
                {
                    // One unconvertible child makes the whole AND unconvertible.
                    if (components.Count < query.Queries.Count)
                        return null;
                    // An empty AND matches everything, hence the always-true comparison.
                    if (components.Count == 0)
                        return "'1' = '1'";

                    StringBuilder andQuery = new StringBuilder("(");
                    foreach (String comp in components)
                    {
                        andQuery.AppendFormat("{0} AND ", comp);
                    }
                    // Removes "AND " and then overwrites the leftover space with ')'. For example,
                    // "(a AND b AND " becomes "(a AND b)". An AND with no children is handled
                    // above.
                    andQuery.Remove(andQuery.Length - 4, 4);
                    andQuery[andQuery.Length - 1] = ')';
                    return andQuery.ToString();
                }
                else
                {
                    // An empty OR matches nothing, hence the always-false comparison.
                    // Any unconvertible child makes the whole OR unconvertible.
                    if (components.Count < query.Queries.Count)
                        return null;
                    if (components.Count == 0)
                        return "'1' = '0'";
                    // A single child is returned without extra parentheses.
                    if (components.Count == 1)
                        return components[0];

                    StringBuilder orQuery = new StringBuilder("(");
                    foreach (String comp in components)
                    {
                        orQuery.AppendFormat("{0} OR ", comp);
                    }
                    // Same trimming as the AND case, using the three characters of "OR ". Example:
                    // "(a OR b OR " becomes "(a OR b)".
                    orQuery.Remove(orQuery.Length - 3, 3);
                    orQuery[orQuery.Length - 1] = ')';
                    return orQuery.ToString();
                }
            }
            else if (condition is NotQuery)
            {
                NotQuery query = (NotQuery)condition;

                // Negated lists are rendered directly as NOT IN instead of going through the
                // generic path below.
                if (query.BaseQuery is ListQuery)
                {
                    ListQuery baseQuery = (ListQuery)query.BaseQuery;

                    StringBuilder str = new StringBuilder();
                    Boolean added = false;
                    str.Append("\"" + baseQuery.Name + "\" not in (");
                    foreach (string s in baseQuery.Values)
                    {
                        added = true;
                        // Each string is escaped by the database's EscapeString and put in single
                        // quotes.
                        str.Append("'" + Database.Instance.EscapeString(s) + "',");
                    }
                    if (added)
                        str.Remove(str.Length - 1, 1);
                    str.Append(")");
                    return str.ToString();
                }
                else if (query.BaseQuery is IntegerListQuery)
                {
                    IntegerListQuery baseQuery = (IntegerListQuery)query.BaseQuery;

                    StringBuilder str = new StringBuilder();
                    Boolean added = false;
                    str.Append("\"" + baseQuery.Name + "\" not in (");
                    foreach (ulong ul in baseQuery.Values)
                    {
                        uint s = (uint)ul;
                        added = true;
                        // Integer values are written unquoted.
                        str.Append(s + ",");
                    }
                    if (added)
                        str.Remove(str.Length - 1, 1);
                    str.Append(")");
                    return str.ToString();
                }
                else
                {
                    String subQuery = ConvertQuery(query.BaseQuery, fieldCallback, fieldContext);
                    // An unconvertible operand makes the NOT match everything, unlike AND and OR,
                    // which pass null upward.
                    if (subQuery == null)
                        return "'1' = '1'";
                    // Turns an IN list on the id or folder column into NOT IN instead of prefixing
                    // NOT. The skipped lengths are those of the quoted column plus " in", 7 and 11
                    // characters, so the rest starts at the value list.
                    if (subQuery.StartsWith("\"id\" in", StringComparison.InvariantCultureIgnoreCase))
                        return "\"id\" not in" + subQuery.Substring(7);
                    if (subQuery.StartsWith("\"folder\" in", StringComparison.InvariantCultureIgnoreCase))
                        return "\"folder\" not in" + subQuery.Substring(11);

                    return "NOT " + subQuery;
                }
            }
            else if (condition is DateQuery)
            {
                DateQuery query = (DateQuery)condition;

                // Inclusive applies to both bounds at once.
                String qoperLess = query.Inclusive ? "<=" : "<";
                String qoperGreater = query.Inclusive ? ">=" : ">";

                // A Min of DateTime.MinValue or a Max of DateTime.MaxValue leaves that side open.
                // Values are compared as tick counts written with the invariant culture.
                if (query.Min != DateTime.MinValue && query.Max == DateTime.MaxValue)
                {
                    return "\"" + query.FieldName + "\"" + qoperGreater + query.Min.Ticks.ToString(CultureInfo.InvariantCulture);
                }
                else
                    if (query.Min == DateTime.MinValue && query.Max != DateTime.MaxValue)
                    {
                        return "\"" + query.FieldName + "\"" + qoperLess + query.Max.Ticks.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                        if (query.Min == query.Max && query.Inclusive == true)
                        {
                            // Equal inclusive bounds collapse to one equality test. Equal bounds
                            // with Inclusive false fall through to the range below with strict
                            // operators on both sides, which no value satisfies.
                            return "\"" + query.FieldName + "\" = " + query.Max.Ticks.ToString(CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            // Example: inclusive bounds with Min ticks 100 and Max ticks 200 on
                            // field date give ("date">=100 and "date"<=200).
                            return "(\"" + query.FieldName + "\"" + qoperGreater + query.Min.Ticks.ToString(CultureInfo.InvariantCulture) +
                            " and \"" + query.FieldName + "\"" + qoperLess + query.Max.Ticks.ToString(CultureInfo.InvariantCulture) + ")";
                        }
            }
            else if (condition is ListQuery)
            {
                ListQuery query = (ListQuery)condition;

                StringBuilder str = new StringBuilder();
                Boolean added = false;
                // Same rendering as the negated string list, using IN.
                str.Append("\"" + query.Name + "\" in (");
                foreach (string s in query.Values)
                {
                    added = true;
                    str.Append("'" + Database.Instance.EscapeString(s) + "',");
                }
                if (added)
                    str.Remove(str.Length - 1, 1);
                str.Append(")");
                return str.ToString();
            }
            else if (condition is IntegerListQuery)
            {
                IntegerListQuery query = (IntegerListQuery)condition;

                StringBuilder str = new StringBuilder();
                Boolean added = false;
                str.Append("\"" + query.Name + "\" in (");
                foreach (ulong ul in query.Values)
                {
                    uint s = (uint)ul;
                    added = true;
                    str.Append(s + ",");
                }
                if (added)
                    str.Remove(str.Length - 1, 1);
                str.Append(")");
                return str.ToString();
            }

            // Unknown condition types give null, which fails an enclosing AND or OR and makes an
            // enclosing NOT match everything.
            return null;
        }

        public static String GetQueryOperator(FieldQuery query)
        {
            switch (query.Match)
            {
                case FieldQuery.QueryMatchType.Equal:
                    return " = ";
                case FieldQuery.QueryMatchType.Like:
                    return " like ";
                case FieldQuery.QueryMatchType.BitAnd:
                    return " & ";
                // In these cases, query.Value must be a string
                // and we use the "like" operator
                case FieldQuery.QueryMatchType.Contains:
                    return " like ";
                case FieldQuery.QueryMatchType.StartsWith:
                    return " like ";
            }
            // Unlisted match types give an empty operator, so the operand follows the field name
            // directly.
            return "";
        }

        public static String GetQueryOperand(FieldQuery query)
        {
            String str = query.Value as String;

            switch (query.Match)
            {
                case FieldQuery.QueryMatchType.Contains:
                    // Percent signs in the text are escaped with a backslash, and ESCAPE names
                    // backslash as the escape character, so a literal % is not treated as a
                    // wildcard. Single quotes are doubled. Example: 50% gives '%50\%%' ESCAPE '\'.
                    return "'%" + str.Replace("%", "\\%").Replace("'", "''") + "%' ESCAPE '\\'";
                case FieldQuery.QueryMatchType.StartsWith:
                    // Same escaping as Contains, with the wildcard only at the end.
                    return "'" + str.Replace("%", "\\%").Replace("'", "''") + "%' ESCAPE '\\'";
                default:
                    // Equal, Like and BitAnd values only have their quotes doubled, so a Like
                    // value keeps any wildcards the caller put in it.
                    return "'" + str.Replace("'", "''") + "'";
            }
        }
    }
}
