/*
 * Holds a date as yyyyMMdd text alongside its parsed DateTime. Setting DateData writes the text;
 * text given to the string constructor is turned into a date by CacheValue. Either way the stored
 * date has no time and an Unspecified kind.
 */
using System;
using System.Globalization;
using MailClient.Resources.iCalendar;

namespace MailClient.iCalendar
{
	/// <summary>
	/// A date without a time (VALUE=DATE), written as yyyyMMdd.
	/// </summary>
	public class DateValue : Value
	{
		/// <summary>
		/// Both the compact and the dashed form are read, but only the compact form is ever
		/// written.
		/// </summary>
		private static readonly string[] formats = new string[]
			{
			"yyyyMMdd",
			"yyyy-MM-dd"
			};

		protected DateTime cachedValue;

		public DateValue(DateTime data)
		{
			DateData = data;
		}

		public DateValue(string data) : base(data)
		{
		}

		/// <summary>
		/// Only the date part is kept; the kind is always Unspecified.
		/// </summary>
		public DateTime DateData
		{
			get { return cachedValue; }
			set
			{
				// The time part is dropped, so a value at 14:30 is stored as midnight of that day.
				cachedValue = DateTime.SpecifyKind(value.Date, DateTimeKind.Unspecified);
				data = cachedValue.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
			}
		}

		protected override void CacheValue()
		{
			DateTime value;

			// An exact invariant-culture match is required, so text with a time part or extra
			// characters throws, with the raw text in the message.
			if (!DateTime.TryParseExact(data, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out value))
				throw new FormatException(ValueTypes.InvalidDateValue + " (" + data + ")");

			cachedValue = DateTime.SpecifyKind(value, DateTimeKind.Unspecified);
		}

		public override bool Equals(object obj)
		{
			DateValue value = obj as DateValue;

			if (value != null)
				return value.DateData == DateData;
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return DateData.GetHashCode();
		}

		public override object Clone()
		{
			// The copy is built from the text as written, so dashed input stays dashed.
			return new DateValue(data);
		}
	}
}
