using System;

namespace MailClient.Storage.Query
{
    /// <summary>
    /// Defines a query condition that compares one field, given by its name, with a value.
    /// </summary>
    [Serializable]
    public class FieldQuery : QueryCondition
    {
        /// <summary>
        /// How the field is compared with the value.
        /// </summary>
        public enum QueryMatchType
        {
            Equal,
            Like,
            BitAnd,
            Contains,
            StartsWith
        }

        private string name;
        private object value;
        private QueryMatchType match;

        /// <summary>
        /// Gets the name of the field.
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Gets the value the field is compared with (a string, or a number).
        /// </summary>
        public object Value
        {
            get { return value; }
        }

        /// <summary>
        /// Gets how the field is compared with the value.
        /// </summary>
        public QueryMatchType Match
        {
            get { return match; }
        }

        /// <summary>
        /// Builds a condition that the field equals the value.
        /// </summary>
        public FieldQuery(string name, object value)
            : this(name, value, QueryMatchType.Equal)
        {
        }

        /// <summary>
        /// Builds a condition that compares the field with the value as given.
        /// </summary>
        public FieldQuery(string name, object value, QueryMatchType match)
        {
            this.name = name;
            this.value = value;
            this.match = match;
        }
    }
}
