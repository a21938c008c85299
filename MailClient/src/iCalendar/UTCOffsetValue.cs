/*
 * Holds an iCalendar UTC offset both as text of the form [-+]HHMM[SS] and as a cached TimeSpan.
 * Setting OffsetData writes the text from the TimeSpan, while CacheValue parses the text into the
 * TimeSpan, also accepting forms with colons. Equality and hashing use the TimeSpan, so equal
 * offsets match whatever text form they came from.
 */
using System;
using MailClient.Resources;

namespace MailClient.iCalendar
{
    internal class UTCOffsetValue : Value
    {
        protected TimeSpan cachedValue;

        public UTCOffsetValue(TimeSpan data)
        {
            OffsetData = data;
        }

        public UTCOffsetValue(string data)
            : base(data)
        { }

        public TimeSpan OffsetData
        {
            get { return cachedValue; }
            // Writes sign, two-digit hours and two-digit minutes, so -5h30m becomes "-0530";
            // seconds are not written, though the cache keeps the full value.
            set
            {
                // [-+]HHMM[SS]
                this.data = (value.Ticks < 0) ? "-" : "+";
                TimeSpan o = (value.Ticks < 0) ? value.Negate() : value;
                this.data += (o.Hours < 10) ? "0" : "";
                this.data += o.Hours.ToString();
                this.data += (o.Minutes < 10) ? "0" : "";
                this.data += o.Minutes.ToString();
                this.cachedValue = value;
            }
        }

        protected override void CacheValue()
        {
            // Lengths 5 and 7 are the compact forms "+0530" and "+053015"; 6 and 9 are the colon
            // forms "+05:30" and "+05:30:15", read at offsets 1, 4 and 7.
            if (data.Length == 5)
                cachedValue = new TimeSpan(Convert.ToInt32(data.Substring(1, 2)),
                    Convert.ToInt32(data.Substring(3, 2)), 0);
            else if (data.Length == 7)
                cachedValue = new TimeSpan(Convert.ToInt32(data.Substring(1, 2)),
                    Convert.ToInt32(data.Substring(3, 2)), Convert.ToInt32(data.Substring(5, 2)));
            else if (data.Length == 6)
                cachedValue = new TimeSpan(Convert.ToInt32(data.Substring(1, 2)),
                    Convert.ToInt32(data.Substring(4, 2)), 0);
            else if (data.Length == 9)
                cachedValue = new TimeSpan(Convert.ToInt32(data.Substring(1, 2)),
                    Convert.ToInt32(data.Substring(4, 2)), Convert.ToInt32(data.Substring(7, 2)));
            else
                throw new FormatException(MailClient.Resources.iCalendar.ValueTypes.InvalidUtcOffsetValue + " (" + data + ")");

            // Digits are parsed as positive and the sign applied afterwards, so "-0530" gives
            // minus five and a half hours.
            if (data[0] == '-')
            {
                cachedValue = cachedValue.Negate();
            }
        }

        public override bool Equals(object obj)
        {
            if (obj is UTCOffsetValue comparator)
                return comparator.OffsetData == OffsetData;
            else
                return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return OffsetData.GetHashCode();
        }

        public override object Clone()
        {
            // Rebuilt from the text, so the copy parses its own offset rather than sharing the
            // cached value.
            return new UTCOffsetValue(data);
        }
    }
}
