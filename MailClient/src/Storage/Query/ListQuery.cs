/*
 * Defines two serializable query conditions that pair a field name with a list of values: strings
 * in ListQuery and ulong ids in IntegerListQuery. Both only hold data and expose it through
 * read-only properties.
 */
using System;
using System.Collections.Generic;

namespace MailClient.Storage.Query
{
    [Serializable]
    public class ListQuery : QueryCondition
    {
        #region Data

        private string name;
        /// <summary>
        /// Stores the sequence reference as given, so it is enumerated only when a consumer reads
        /// Values.
        /// </summary>
        private IEnumerable<string> values;

        #endregion

        #region Properties

        public string Name
        {
            get { return name; }
        }

        public IEnumerable<string> Values
        {
            get { return values; }
        }

        #endregion

        #region Public constructors

        public ListQuery(string name, IEnumerable<string> values)
        {
            this.name = name;
            this.values = values;
        }

        #endregion
    }

    [Serializable]
    public class IntegerListQuery : QueryCondition
    {
        #region Data

        private string name;
        /// <summary>
        /// As with ListQuery, the sequence reference is kept as given, not copied.
        /// </summary>
        private IEnumerable<ulong> values;

        #endregion

        #region Properties

        public string Name
        {
            get { return name; }
        }

        public IEnumerable<ulong> Values
        {
            get { return values; }
        }

        #endregion

        #region Public constructors

        public IntegerListQuery(string name, IEnumerable<ulong> values)
        {
            this.name = name;
            this.values = values;
        }

        #endregion
    }
}
