/*
 * Describes one sort key for a storage query: the field names it involves, the expression to sort
 * by, the direction and an optional localization callback. The constructors chain so that each one
 * sets fields, expression and sort; the callback overloads then add the callback. No member
 * changes an instance after construction, and ReverseDirection builds a new one instead.
 */
using System;

namespace MailClient.Storage.Query
{
    [Serializable]
    public class SortField
    {
        private string[] fields;
        private string expression;
        private SortOrder sort;
        /// <summary>
        /// Left null by the constructors that take no callback.
        /// </summary>
        private SortFieldCallback localizationCallback;

        public string[] Fields
        {
            get
            {
                return fields;
            }
        }

        public string Expression
        {
            get
            {
                return expression;
            }
        }

        public SortOrder Sort
        {
            get
            {
                return sort;
            }
        }

        public SortFieldCallback LocalizationCallback
        {
            get
            {
                return localizationCallback;
            }
        }

        public SortField(string field,SortOrder sort)
        {
            // With a single field, the expression is that name wrapped in double quotes; for
            // example, field Subject gives the expression "Subject", quotes included.
            fields = new string[] { field };
            expression = "\"" + field + "\"";
            this.sort = sort;
        }

        public SortField(string field, string expression, SortOrder sort):this(new string[] {field }, expression, sort)
        {
        }

        public SortField(string[] fields,string expression, SortOrder sort)
        {
            // The array is stored as passed, not copied, so it is shared with any instance that
            // ReverseDirection builds from this one.
            this.fields = fields;
            this.expression = expression;
            this.sort = sort;
        }

        public SortField(string field, SortOrder sort, SortFieldCallback localizationCallback):this(field,sort)
        {
            this.localizationCallback = localizationCallback;
        }

        public SortField(string field, string expression, SortOrder sort, SortFieldCallback localizationCallback): this(field, expression, sort)
        {
            this.localizationCallback = localizationCallback;
        }

        public SortField(string[] fields, string expression, SortOrder sort, SortFieldCallback localizationCallback) : this(fields, expression, sort)
        {
            this.localizationCallback = localizationCallback;
        }

        public SortField ReverseDirection()
        {
            // Fields, expression and callback are kept and only the order flips: Ascending becomes
            // Descending, and any other value becomes Ascending.
            return new SortField(fields, expression, sort == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending, localizationCallback);
        }

        public enum SortOrder
        {
            Ascending,
            Descending
        }
    }
}
