using System;
using MailClient.Storage.Query;
using MailClient.iCalendar;

namespace MailClient.CalDav.QueryObjects
{
    /// <summary>
    /// Converting query objects to xml text at caldav queries.
    /// </summary>
    public static class QueryProcessor
    {
        /// <summary>
        /// CalDAV XML namespace.
        /// </summary>
        private const string CalDavNamespace = "urn:ietf:params:xml:ns:caldav";

        /// <summary>
        /// Delegate defining callback used when processing query.
        /// </summary>
        /// <param name="query">Input query condition.</param>
        /// <param name="context">Context object.</param>
        /// <param name="outputWriter">XML Output writer.</param>
        /// <returns>Whether the query should not be further processed.</returns>
        public delegate bool ProcessFieldCallback(QueryCondition query, object context,
            System.Xml.XmlWriter outputWriter);

        /// <summary>
        /// Converts a generic query to CalDAV query.
        /// </summary>
        /// <param name="query">Input query condition.</param>
        /// <param name="outputWriter">Caldav output query writer.</param>
        /// <exception cref="InvalidOperationException">When there's an OR in the 
        /// query.</exception>
        /// <exception cref="ArgumentNullException">When any parameter is null.</exception>
        public static void ConvertQuery(QueryCondition query, System.Xml.XmlWriter outputWriter)
        {
            // Runs with no field callback or context.
            ConvertQuery(query, null, null, outputWriter);
        }

        /// <summary>
        /// Converts a generic query to CalDAV query.
        /// </summary>
        /// <param name="query">Input query condition.</param>
        /// <param name="fieldCallback">Delegate for processing any field condition.
        /// Can be null. If the method returns true, the query is fone, and
        /// subcondition queries are not be visited.</param>
        /// <param name="fieldContext">Processing context object.</param>
        /// <param name="outputWriter">Caldav output query writer.</param>
        /// <exception cref="InvalidOperationException">When there's an OR in the 
        /// query.</exception>
        /// <exception cref="ArgumentNullException">When any parameter is null.</exception>
        public static void ConvertQuery(QueryCondition query,
            ProcessFieldCallback fieldCallback, object fieldContext,
            System.Xml.XmlWriter outputWriter)
        {
            ConvertQuery(query, fieldCallback, fieldContext,
                outputWriter, null);
        }

        /// <summary>
        /// Converts a generic query to CalDAV query.
        /// </summary>
        /// <param name="condition">Input query condition.</param>
        /// <param name="fieldCallback">Delegate for processing any field condition.
        /// Can be null. If the method returns true, the query is fone, and
        /// subcondition queries are not be visited.</param>
        /// <param name="fieldContext">Processing context object.</param>
        /// <param name="outputWriter">Caldav output query writer.</param>
        /// <param name="element"></param>
        /// <exception cref="InvalidOperationException">When there's an OR in the 
        /// query.</exception>
        /// <exception cref="ArgumentNullException">When outputWriter is null.</exception>
        private static void ConvertQuery(QueryCondition condition,
            ProcessFieldCallback fieldCallback, object fieldContext,
            System.Xml.XmlWriter outputWriter, string element)
        {
            // A null condition writes nothing, and that includes missing inner queries.
            if (condition == null)
                return;

            if (fieldCallback != null)
            {
                // A callback that returns true has written or skipped this condition, and its
                // inner queries are not visited.
                if (fieldCallback(condition, fieldContext, outputWriter))
                    return;
            }

            CompQuery compQuery = condition as CompQuery;
            if (compQuery != null)
            {
                outputWriter.WriteStartElement("C", "comp-filter", CalDavNamespace);
                outputWriter.WriteAttributeString("name", compQuery.Name);
                ConvertQuery(compQuery.InnerQuery, fieldCallback, fieldContext,
                    outputWriter);
                // The "is-not-defined" element from a NOT query is written inside the filter,
                // after its inner query.
                if (!string.IsNullOrEmpty(element))
                    outputWriter.WriteElementString(element, CalDavNamespace, "");
                outputWriter.WriteEndElement();
                return;
            }

            PropQuery propQuery = condition as PropQuery;
            if (propQuery != null)
            {
                outputWriter.WriteStartElement("C", "prop-filter", CalDavNamespace);
                outputWriter.WriteAttributeString("name", propQuery.Name);
                ConvertQuery(propQuery.InnerQuery, fieldCallback, fieldContext,
                    outputWriter);
                if (!string.IsNullOrEmpty(element))
                    outputWriter.WriteElementString(element, CalDavNamespace, "");
                outputWriter.WriteEndElement();
                return;
            }

            ParamQuery paramQuery = condition as ParamQuery;
            if (paramQuery != null)
            {
                outputWriter.WriteStartElement("C", "param-filter", CalDavNamespace);
                outputWriter.WriteAttributeString("name", paramQuery.Name);
                ConvertQuery(paramQuery.InnerQuery, fieldCallback, fieldContext,
                    outputWriter);
                if (!string.IsNullOrEmpty(element))
                    outputWriter.WriteElementString(element, CalDavNamespace, "");
                outputWriter.WriteEndElement();
                return;
            }

            BooleanQuery booleanCondition = condition as BooleanQuery;
            if (booleanCondition != null)
            {
                // Children of an AND are written one after another at the same level, since nested
                // filters are all combined as AND.
                if (booleanCondition.MatchBoth) //CalDAV has no possibility to OR condition
                    foreach (QueryCondition c in booleanCondition.Queries)
                        ConvertQuery(c, fieldCallback, fieldContext,
                            outputWriter, null);
                else
                    throw new InvalidOperationException(
                        MailClient.Resources.Protocols.CalDav.QueryObjects.
                        CannotApplyORToCalDAV);
            }

            NotQuery notQuery = condition as NotQuery;
            if (notQuery != null)
            {
                // Only component and property filters can be negated; a NOT over any other
                // condition writes nothing.
                if (notQuery.BaseQuery is CompQuery || notQuery.BaseQuery is PropQuery)
                    ConvertQuery(notQuery.BaseQuery, fieldCallback, fieldContext,
                        outputWriter, "is-not-defined");
            }

            DateQuery dateQuery = condition as DateQuery;
            if (dateQuery != null)
            {
                outputWriter.WriteStartElement("C", "time-range", CalDavNamespace);
                // Open-ended bounds leave out that attribute instead of writing the minimum or
                // maximum date.
                if (dateQuery.Min != DateTime.MinValue)
                    outputWriter.WriteAttributeString("start", 
                        new DateTimeValue(dateQuery.Min).Data);
                if (dateQuery.Max != DateTime.MaxValue)
                    outputWriter.WriteAttributeString("end",
                        new DateTimeValue(dateQuery.Max).Data);
                outputWriter.WriteEndElement();

            }

            TextQuery textQuery = condition as TextQuery;
            if (textQuery != null)
            {
                outputWriter.WriteStartElement("C", "text-match", CalDavNamespace);
                if(!string.IsNullOrEmpty(textQuery.Collation))
                    outputWriter.WriteAttributeString("collation", textQuery.Collation);
                if(textQuery.Negate)
                    outputWriter.WriteAttributeString("negate-condition", "yes");
                outputWriter.WriteString(textQuery.Match);
                outputWriter.WriteEndElement();
            }
        }
    }
}
