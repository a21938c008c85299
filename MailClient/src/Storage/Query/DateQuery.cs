using System;

namespace MailClient.Storage.Query
{
    /// <summary>
    /// Defines a query condition based on a field specified by its name
    /// ranging between two dates.
    /// </summary>
	[Serializable]
    public class DateQuery : QueryCondition
    {
		// Stores the given field name.
        private string fieldName;

		// Stores the bottom of the range of acceptable values.
        private DateTime min;

		// Stores the top of the range of acceptable values.
        private DateTime max;

		// Stores whether the range shall be inclusive-inclusive
		// (true) or inclusive-exclusive (false).
        private bool inclusive;
		
		/// <summary>
		/// Gets the field given by its name.
		/// </summary>
        public string FieldName
        {
            // The name is stored exactly as given; no constructor checks it against any list of
            // fields.
            get { return fieldName; }
        }

		/// <summary>
		/// Gets the bottom of the range of acceptable values.
		/// </summary>
        public DateTime Min
        {
            get { return min; }
        }

		/// <summary>
		/// Gets the top of the range of acceptable values.
		/// </summary>
        public DateTime Max
        {
            get { return max; }
        }

		/// <summary>
		/// Gets whether the range shall be inclusive-inclusive
		/// (<code>true</code>) or open at the end
		/// (<code>false</code>).
		/// </summary>
		public bool Inclusive
		{
			get { return inclusive; }
		}

		/// <summary>
		/// Builds a new query condition based on the given field name
		/// and the exact date it must have.
		/// </summary>
		/// <param name="fieldName">Name of the indexed field whose
		/// value must be queried.</param>
		/// <param name="dateTime">Date meeting the criterium.</param>
		public DateQuery(string fieldName, DateTime dateTime)
		{
			// A single date is a range of one instant: min equals max, both ends included.
			this.fieldName = fieldName;
			this.min = dateTime;
			this.max = dateTime;
			this.inclusive = true;
		}

		/// <summary>
		/// Builds a new query condition based on the given field name
		/// and the range of dates it must meet.
		/// </summary>
		/// <param name="fieldName">Name of the indexed field whose
		/// value must be queried.</param>
		/// <param name="min">Bottom of the range of acceptable values.</param>
		/// <param name="max">Top of the range of acceptable values.</param>
		public DateQuery(string fieldName, DateTime min, DateTime max)
		{
			this.fieldName = fieldName;
			// No constructor checks the order of the bounds. A min later than max is kept as
			// given.
			this.min = min;
			this.max = max;
			this.inclusive = true;
		}

		/// <summary>
		/// Builds a new query condition based on the given field name
		/// and the range of dates it must meet, with the option
		/// of setting the range to be inclusive-exclusive.
		/// </summary>
		/// <param name="fieldName">Name of the indexed field whose
		/// value must be queried.</param>
		/// <param name="min">Bottom of the range of acceptable values.</param>
		/// <param name="max">Top of the range of acceptable values.</param>
		/// <param name="inclusive">Whether the range shall be inclusive-inclusive
		/// (<code>true</code>) or open at the end
		/// (<code>false</code>).</param>
		public DateQuery(string fieldName, DateTime min, DateTime max,
			bool inclusive)
		{
			this.fieldName = fieldName;
			this.min = min;
			this.max = max;
			// With inclusive false, max itself is excluded. For example, midnight of one day to
			// midnight of the next matches exactly that first day and nothing of the second.
			this.inclusive = inclusive;
		}
    }
}
