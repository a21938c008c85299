/*
 * Holds an iCalendar UTC offset both as text, such as "+0530", and as a TimeSpan, keeping the two
 * in step. Setting OffsetData rewrites the text, and text given to the constructor is parsed in
 * CacheValue.
 */
using System;

namespace MailClient.iCalendar
{
    #region UtcOffsetValue

    internal class UtcOffsetValue : Value
    {
        protected TimeSpan cachedValue;

        public UtcOffsetValue(TimeSpan data)
        {
            this.OffsetData = data;
        }

        public UtcOffsetValue(string data)
            : base(data) { }

        public TimeSpan OffsetData
        {
            get { return this.cachedValue; }
            set
            {
                // The sign comes from the ticks, and the magnitude is written as two-digit hours
                // and minutes, so -5:30 becomes "-0530". Seconds are left out of the text but kept
                // in cachedValue.
                data = (value.Ticks < 0 ? "-" : "+");

                TimeSpan _value = (value.Ticks < 0 ? value.Negate() : value);

                data += (_value.Hours < 10 ? "0" : "") + _value.Hours.ToString();
                data += (_value.Minutes < 10 ? "0" : "") + _value.Minutes.ToString();

                this.cachedValue = value;
            }
        }

        protected override void CacheValue()
        {
            // Five characters hold sign, hours and minutes, and seven add seconds, so "-013045"
            // gives 1:30:45. Any other length throws.
            if (data.Length == 5)
            {
                this.cachedValue = new TimeSpan(Convert.ToInt32(data.Substring(1, 2)),
                    Convert.ToInt32(data.Substring(3, 2)), 0);
            }
            else if (data.Length == 7)
            {
                this.cachedValue = new TimeSpan(Convert.ToInt32(data.Substring(1, 2)),
                    Convert.ToInt32(data.Substring(3, 2)), Convert.ToInt32(data.Substring(5, 2)));
            }
            else
            {
                throw new FormatException(Resources.iCalendar.ValueTypes.InvalidUtcOffsetValue + " (" + data + ")");
            }

            // Only '-' negates, and any other first character is read as positive.
            if (data[0] == '-')
            {
                this.cachedValue = cachedValue.Negate();
            }
        }
    }

    #endregion
}
