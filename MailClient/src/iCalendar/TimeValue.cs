using System;

using MailClient.Resources.iCalendar;

namespace MailClient.iCalendar
{
	/// <summary>
	/// Represent individual value, where type is known
	/// </summary>
	public class TimeValue : Value
	{
		protected DateTime cachedValue;

		/// <summary>
		/// Creates new instance
		/// </summary>
		/// <param name="data">Value</param>
		public TimeValue(DateTime data) { TimeData = data; }

		/// <summary>
		/// Creates new instance
		/// </summary>
		/// <param name="data">Value</param>
		public TimeValue(string data) : base(data) { }

		/// <summary>
		/// Gets/sets time value
		/// </summary>
		public DateTime TimeData
		{
			// Returns the parsed value; a string constructor leaves it to CacheValue, which the
			// base class is expected to call.
			get { return cachedValue; }
			set
			{
				// Stored as "HHmmss", with "Z" appended only for UTC values; 14:05:09 UTC is
				// stored as "140509Z" and the date part is dropped.
				data = value.ToString("HHmmss");
				if (value.Kind == DateTimeKind.Utc)
					data += "Z";

				CacheValue();
			}
		}

		/// <summary>
		/// Caches data in some cached format
		/// </summary>
		protected override void CacheValue()
		{
			try
			{
				// The date is fixed at 1/1/1 so two times compare equal whenever hours, minutes,
				// seconds and kind match.
				cachedValue = new DateTime(1, 1, 1,
										   Convert.ToInt32(data.Substring(0, 2)),
										   Convert.ToInt32(data.Substring(2, 2)),
										   Convert.ToInt32(data.Substring(4, 2)),
										   data.EndsWith("Z") ? DateTimeKind.Utc : DateTimeKind.Local);
			}
			catch (Exception)
			{
				// Any parse failure, including data shorter than six characters, surfaces as a
				// FormatException that carries the raw text.
				throw new FormatException(ValueTypes.InvalidTimeValue + " (" + data + ")");
			}
		}

		public override bool Equals(object obj)
		{
			TimeValue val = obj as TimeValue;
			if (val != null)
				return val.TimeData == TimeData;
			else
				return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return TimeData.GetHashCode();
		}
		
		public override object Clone()
		{
			return new TimeValue(data);
		}

	}
}
