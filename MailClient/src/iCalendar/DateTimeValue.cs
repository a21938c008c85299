/*
 * Keeps an iCalendar date or date-time as text together with a parsed DateTime. Setting
 * DateTimeData writes basic "yyyyMMddTHHmmss" text, adding Z for UTC values, and CacheValue parses
 * the text back, moving a numeric offset into UTC. Equality and hashing use only the parsed
 * DateTime.
 */
using System;
using System.Globalization;
using MailClient.Resources.iCalendar;

namespace MailClient.iCalendar
{
	public class DateTimeValue : Value
	{
		private static readonly string[] formats = new string[]
			{
			"yyyyMMdd",
			"yyyyMMddTHHmmss",
			"yyyy-MM-dd",
			"yyyy-MM-ddTHH:mm:ss",
			"yyyyMMddTHHmmssFFFFFFF",
			"yyyyMMddTHHmmss.FFFFFFF",
			"yyyy-MM-ddTHH:mm:ss.FFFFFFF"
			};

		protected DateTime cachedValue;

		public DateTimeValue (DateTime data)
		{
			DateTimeData = data;
		}

		public DateTimeValue (string data) : base (data)
		{
		}

		public DateTime DateTimeData
		{
			get
			{
				return this.cachedValue;
			}

			set
			{
				// Only whole seconds are written, so fractional seconds are lost from the text
				// while cachedValue keeps them.
				this.data = value.ToString ("yyyyMMdd", CultureInfo.InvariantCulture) + "T" + value.ToString ("HHmmss", CultureInfo.InvariantCulture);
				if (value.Kind == DateTimeKind.Utc)
					this.data += "Z";

				this.cachedValue = value;
			}
		}

		protected override void CacheValue ()
		{
			string tmp;

			try
			{
				tmp = data;

				int timesep = tmp.LastIndexOfAny (new char []
					{
						'Z',
						'+',
						'-'
					});

				// An index above 7 puts the marker after the date, so the '-' separators of
				// "yyyy-MM-dd" at indexes 4 and 7 are not read as an offset. A 16-character
				// "yyyyMMddTHHmmssZ" value gives 15 and is cut to its first 15 characters.
				if (timesep > 7)
					tmp = data.Substring (0, timesep);

				cachedValue = DateTime.ParseExact (tmp, formats, CultureInfo.InvariantCulture, DateTimeStyles.None);

				// Adjust tz
				if (timesep > 7)
				{
					if (!data [timesep].Equals ('Z'))
					{
						UTCOffsetValue offset = new UTCOffsetValue (data.Substring (timesep));
						// The offset is subtracted so the result, marked UTC below, is in UTC.
						cachedValue = cachedValue.Subtract (offset.OffsetData);
					}
					cachedValue = DateTime.SpecifyKind (cachedValue, DateTimeKind.Utc);

				}
				else
				{
					// With no zone marker, the time is left with Kind Unspecified.
					cachedValue = DateTime.SpecifyKind (cachedValue, DateTimeKind.Unspecified);
				}

			}
			catch (SystemException)
			{
				// Just ignore this exception when the data must be the infinity UTC
				// because it is the only way M$ can represent a 'no end' date.
				if (data.Equals ("00001231T000000Z"))
					cachedValue = DateTime.MinValue;
				else
					throw new FormatException (ValueTypes.InvalidDatetimeValue + " (" + data + ")");
			}
		}

		public override bool Equals (object obj)
		{
			DateTimeValue tmp = obj as DateTimeValue;

			if (tmp != null)
				return tmp.DateTimeData == this.DateTimeData;
			return base.Equals (obj);
		}

		public override int GetHashCode ()
		{
			return DateTimeData.GetHashCode ();
		}

		public override object Clone ()
		{
			// The copy is built from the stored text, not from the parsed DateTime.
			return new DateTimeValue (data);
		}
	}
}
