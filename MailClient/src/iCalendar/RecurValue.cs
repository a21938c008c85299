/*
 * Converts an iCalendar recurrence rule between its text form, such as FREQ=WEEKLY;BYDAY=MO,FR,
 * and an IRecurrenceRule object. CacheValue parses the stored text key by key into a
 * RecurrenceRuleComposer. ComposeData walks the rule and writes the text back, leaving out parts
 * that hold default values: interval 1, week start Monday, count 0, no end date and empty lists.
 * Data, Compose, Equals, GetHashCode and Clone all go through ComposeData, so the text they use is
 * rebuilt from the rule rather than echoed from the input, and inputs written differently compare
 * equal once their rules match.
 */
namespace MailClient.iCalendar
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using MailClient.Schedule.Recurrence;
    using MailClient.Resources.iCalendar;

    /// <summary>
    /// A recurrence value keeps its meaning in rule. The text given to the string constructor or
    /// the Data setter is stored by the base class, and CacheValue fills rule from that text.
    /// </summary>
    public class RecurValue : Value
    {
        /// <summary>
        /// Set by the rule constructor or by CacheValue. ComposeData reads it through Rule, so it
        /// must be set before Data, Compose, Equals, GetHashCode or Clone is used.
        /// </summary>
        private IRecurrenceRule rule;

        public RecurValue(IRecurrenceRule rule)
        {
            // The incoming rule is wrapped in a new RecurrenceRuleComposer with a null first
            // argument, so Rule returns that composer, not the object the caller passed.
            this.rule = new RecurrenceRuleComposer(null, rule);
        }

        /// <summary>
        /// This constructor does not set rule itself. rule comes from CacheValue parsing the stored
        /// text.
        /// </summary>
        public RecurValue(string data) : base(data)
        {
        }

        public override string Data
        {
            get
            { 
                // The getter never returns the stored text; it composes from Rule on every read.
                // For example, FREQ=DAILY;INTERVAL=1, once parsed, reads back as FREQ=DAILY.
                return ComposeData();
            }
            // The setter only hands the text to the base class. rule is replaced only when
            // CacheValue parses that text.
            set { base.Data = value; }
        }

        public IRecurrenceRule Rule
        {
            get { return rule; }
        }

        public override string Compose()
        {
            return ComposeData();
        }

        /// <summary>
        /// Writes the parts in a fixed order: FREQ, then UNTIL or COUNT, INTERVAL, BYSECOND,
        /// BYMINUTE, BYHOUR, BYDAY, BYMONTHDAY, BYYEARDAY, BYWEEKNO, BYMONTH, BYSETPOS and WKST.
        /// Each part ends in a semicolon, and the result drops the last one.
        /// </summary>
        protected string ComposeData()
        {
            string sFreq;
            StringBuilder builder = new StringBuilder();
            // Only the seven known frequencies are written. Any other enum value throws
            // FormatException, so such a rule cannot be composed at all.
            switch (Rule.Frequency)
            {
                case RecurrenceFrequency.Secondly:
                    sFreq = "SECONDLY";
                    break;
                case RecurrenceFrequency.Minutely:
                    sFreq = "MINUTELY";
                    break;
                case RecurrenceFrequency.Hourly:
                    sFreq = "HOURLY";
                    break;
                case RecurrenceFrequency.Daily:
                    sFreq = "DAILY";
                    break;
                case RecurrenceFrequency.Weekly:
                    sFreq = "WEEKLY";
                    break;
                case RecurrenceFrequency.Monthly:
                    sFreq = "MONTHLY";
                    break;
                case RecurrenceFrequency.Yearly:
                    sFreq = "YEARLY";
                    break;
                default:
                    throw new FormatException(ValueTypes.TheICalendarRecurrence);
            }
            builder.AppendFormat("FREQ={0};", sFreq);
            // UNTIL wins over COUNT. DateTime.MinValue means no end date, and only then is COUNT
            // checked, with 0 meaning no count, so at most one of the two appears.
            if (Rule.Until != DateTime.MinValue)
            {
                builder.AppendFormat("UNTIL={0};", new DateTimeValue(Rule.Until).Data);
            }
            else if (Rule.Count != 0)
            {
                builder.AppendFormat("COUNT={0};", new IntegerValue(Rule.Count).Data);
            }
            // An interval of 1 is left out, which matches the default CacheValue uses when
            // INTERVAL is missing.
            if (Rule.Interval != 1)
            {
                builder.AppendFormat("INTERVAL={0};", new IntegerValue(Rule.Interval).Data);
            }
            // Each BY list is written only when it has elements. An absent list parses back as an
            // empty array in LoadIntArray, so it stays empty through a round trip.
            if (Rule.BySecond.Length > 0)
            {
                builder.AppendFormat("BYSECOND={0};", SaveIntArray(Rule.BySecond));
            }
            if (Rule.ByMinute.Length > 0)
            {
                builder.AppendFormat("BYMINUTE={0};", SaveIntArray(Rule.ByMinute));
            }
            if (Rule.ByHour.Length > 0)
            {
                builder.AppendFormat("BYHOUR={0};", SaveIntArray(Rule.ByHour));
            }
            if (Rule.ByDay.Length > 0)
            {
                builder.Append("BYDAY=");
                // Each entry is the IntegerValue text of OrderWeek followed by the two-letter day
                // code, or the code alone when OrderWeek is 0. For example, Monday and Friday with
                // OrderWeek 0 give MO,FR, with a trailing comma.
                foreach (WeekDayNum dayNum in Rule.ByDay)
                {
                    string dayCode = DayOfWeekToString(dayNum.Day);
                    if (dayNum.OrderWeek != 0)
                    {
                        builder.AppendFormat("{0}{1},", new IntegerValue(dayNum.OrderWeek).Data, dayCode);
                    }
                    else
                    {
                        builder.AppendFormat("{0},", dayCode);
                    }
                }
                // The list is non-empty here, so the loop always leaves a trailing comma to remove
                // before the closing semicolon, giving BYDAY=MO,FR;.
                builder.Remove(builder.Length - 1, 1);
                builder.Append(";");
            }
            if (Rule.ByMonthDay.Length > 0)
            {
                builder.AppendFormat("BYMONTHDAY={0};", SaveIntArray(Rule.ByMonthDay));
            }
            if (Rule.ByYearDay.Length > 0)
            {
                builder.AppendFormat("BYYEARDAY={0};", SaveIntArray(Rule.ByYearDay));
            }
            if (Rule.ByWeekNo.Length > 0)
            {
                builder.AppendFormat("BYWEEKNO={0};", SaveIntArray(Rule.ByWeekNo));
            }
            if (Rule.ByMonth.Length > 0)
            {
                builder.AppendFormat("BYMONTH={0};", SaveIntArray(Rule.ByMonth));
            }
            if (Rule.BySetpos.Length > 0)
            {
                builder.AppendFormat("BYSETPOS={0};", SaveIntArray(Rule.BySetpos));
            }
            // Monday is the week start CacheValue assumes when WKST is missing, so only other days
            // are written.
            if (Rule.WeekStart != DayOfWeek.Monday)
            {
                builder.AppendFormat("WKST={0};", DayOfWeekToString(Rule.WeekStart));
            }
            // FREQ is always written, so the builder always ends in a semicolon that can be
            // dropped. A daily rule with nothing else builds FREQ=DAILY; and returns FREQ=DAILY.
            return builder.ToString(0, builder.Length - 1);
        }

        /// <summary>
        /// Finds each key with a case-insensitive IndexOf anywhere in the text. The value runs from
        /// after the equals sign to the next semicolon, or to the end of the text if there is none.
        /// Keys that are absent take the same defaults that ComposeData leaves out.
        /// </summary>
        protected override void CacheValue()
        {
            RecurrenceFrequency frequency;
            DateTime until;
            int count;
            int interval;
            int[] bysecond;
            int[] byminute;
            int[] byhour;
            WeekDayNum[] byday;
            int[] bymonthday;
            int[] byyearday;
            int[] byweekno;
            int[] bymonth;
            int[] bysetpos;
            DayOfWeek wkst;
            // FREQ is required. Without it, FormatException is thrown before any other key is
            // read.
            int startIndex = this.data.IndexOf("freq=", StringComparison.InvariantCultureIgnoreCase);
            if (startIndex != -1)
            {
                // 5 is the length of freq=, which moves startIndex to the first character of the
                // value.
                startIndex += 5;
                int endIndex = this.data.IndexOf(';', startIndex);
                string str = this.data.Substring(startIndex, (endIndex == -1) ? (this.data.Length - startIndex) : (endIndex - startIndex));
                // The key match ignores case, but this switch does not. So freq=WEEKLY is
                // accepted, while FREQ=weekly throws with the value added to the message.
                switch (str)
                {
                    case "SECONDLY":
                        frequency = RecurrenceFrequency.Secondly;
                        break;
                    case "MINUTELY":
                        frequency = RecurrenceFrequency.Minutely;
                        break;
                    case "HOURLY":
                        frequency = RecurrenceFrequency.Hourly;
                        break;
                    case "DAILY":
                        frequency = RecurrenceFrequency.Daily;
                        break;
                    case "WEEKLY":
                        frequency = RecurrenceFrequency.Weekly;
                        break;
                    case "MONTHLY":
                        frequency = RecurrenceFrequency.Monthly;
                        break;
                    case "YEARLY":
                        frequency = RecurrenceFrequency.Yearly;
                        break;
                    default:
                        throw new FormatException(ValueTypes.TheICalendarRecurrence2 + " (" + str + ")");
                }
            }
            else
            {
                throw new FormatException(ValueTypes.TheICalendarRecurrence3);
            }
            startIndex = this.data.IndexOf("until=", StringComparison.InvariantCultureIgnoreCase);
            if (startIndex != -1)
            {
                // 6 is the length of until=. The value text is converted by DateTimeValue.
                startIndex += 6;
                int endIndex = this.data.IndexOf(';', startIndex);
                string untilText = this.data.Substring(startIndex, (endIndex == -1) ? (this.data.Length - startIndex) : (endIndex - startIndex));
                until = new DateTimeValue(untilText).DateTimeData;
            }
            else
            {
                until = DateTime.MinValue;
            }
            startIndex = this.data.IndexOf("count=", StringComparison.InvariantCultureIgnoreCase);
            // COUNT is read only when no UNTIL was found. A text with both keeps UNTIL and sets
            // count to 0, in line with ComposeData, which never writes both.
            if ((until == DateTime.MinValue) && (startIndex != -1))
            {
                startIndex += 6;
                int endIndex = this.data.IndexOf(';', startIndex);
                string countText = this.data.Substring(startIndex, (endIndex == -1) ? (this.data.Length - startIndex) : (endIndex - startIndex));
                count = new IntegerValue(countText).IntegerData;
            }
            else
            {
                count = 0;
            }
            startIndex = this.data.IndexOf("interval=", StringComparison.InvariantCultureIgnoreCase);
            if (startIndex != -1)
            {
                // 9 is the length of interval=. When the key is missing, interval falls back to 1.
                startIndex += 9;
                int endIndex = this.data.IndexOf(';', startIndex);
                string intervalText = this.data.Substring(startIndex, (endIndex == -1) ? (this.data.Length - startIndex) : (endIndex - startIndex));
                interval = new IntegerValue(intervalText).IntegerData;
            }
            else
            {
                interval = 1;
            }
            bysecond = LoadIntArray("bysecond", this.data);
            byminute = LoadIntArray("byminute", this.data);
            byhour = LoadIntArray("byhour", this.data);
            startIndex = this.data.IndexOf("byday=", StringComparison.InvariantCultureIgnoreCase);
            if (startIndex != -1)
            {
                startIndex += 6;
                int endIndex = this.data.IndexOf(';', startIndex);
                // BYDAY values are split on commas. An empty element, as in BYDAY=MO,,FR or BYDAY=
                // followed directly by a semicolon, throws FormatException.
                string[] strArray = this.data.Substring(startIndex, (endIndex == -1) ? (this.data.Length - startIndex) : (endIndex - startIndex)).Split(new char[] { ',' });
                byday = new WeekDayNum[strArray.Length];
                for (int i = 0; i < strArray.Length; i++)
                {
                    if (string.IsNullOrEmpty(strArray[i]))
                    {
                        throw new FormatException(ValueTypes.TheICalendarRecurrence5);
                    }
                    int index = 0;
                    int orderWeek = 0;
                    // An entry that starts with a sign or a digit carries a week ordinal. The
                    // do-while always skips the first character, then skips any digits. For
                    // example, -1FR stops at index 2, giving ordinal text -1 and day code FR.
                    // Reaching the end of the entry, as with 2 alone, means no day code follows,
                    // and that throws.
                    if (strArray[i].StartsWith("+") || strArray[i].StartsWith("-") || char.IsDigit(strArray[i][0]))
                    {
                        do
                        {
                            index++;
                            if (index == strArray[i].Length)
                            {
                                throw new FormatException(ValueTypes.TheICalendarRecurrence5);
                            }
                        }
                        while (char.IsDigit(strArray[i][index]));
                        orderWeek = new IntegerValue(strArray[i].Substring(0, index)).IntegerData;
                    }
                    // index is 0 when there was no ordinal, so the whole entry is the day code. It
                    // must be one of the exact uppercase codes DayOfWeekFromString accepts.
                    string dayCode = strArray[i].Substring(index);
                    DayOfWeek day = this.DayOfWeekFromString(dayCode);
                    byday[i] = new WeekDayNum(orderWeek, day);
                }
            }
            else
            {
                byday = new WeekDayNum[0];
            }
            bymonthday = LoadIntArray("bymonthday", this.data);
            byyearday = LoadIntArray("byyearday", this.data);
            byweekno = LoadIntArray("byweekno", this.data);
            bymonth = LoadIntArray("bymonth", this.data);
            bysetpos = LoadIntArray("bysetpos", this.data);
            startIndex = this.data.IndexOf("wkst=", StringComparison.InvariantCultureIgnoreCase);
            if (startIndex != -1)
            {
                // 5 is the length of wkst=. Without the key, the week starts on Monday.
                startIndex += 5;
                int endIndex = this.data.IndexOf(';', startIndex);
                string weekStartText = this.data.Substring(startIndex, (endIndex == -1) ? (this.data.Length - startIndex) : (endIndex - startIndex));
                wkst = this.DayOfWeekFromString(weekStartText);
            }
            else
            {
                wkst = DayOfWeek.Monday;
            }
            // The two empty DateTime arrays and DateTime.MinValue are fixed arguments; nothing in
            // the parsed text feeds them.
            rule = new RecurrenceRuleComposer(frequency,
                                              until,
                                              count,
                                              interval,
                                              bysecond,
                                              byminute,
                                              byhour,
                                              byday,
                                              bymonthday,
                                              byyearday,
                                              byweekno,
                                              bymonth,
                                              bysetpos,
                                              new DateTime[0],
                                              new DateTime[0],
                                              DateTime.MinValue,
                                              wkst);
        }

        /// <summary>
        /// Reads a comma-separated integer list for the given key, matched case-insensitively with
        /// an equals sign appended. For example, BYMONTH=1,7 gives {1, 7} as converted by
        /// IntegerValue. A missing key yields an empty array, which ComposeData treats as absent.
        /// </summary>
        private int[] LoadIntArray(string name, string data)
        {
            name = name + "=";
            int startIndex = data.IndexOf(name, StringComparison.InvariantCultureIgnoreCase);
            if (startIndex != -1)
            {
                startIndex += name.Length;
                int endIndex = data.IndexOf(';', startIndex);
                string[] strArray = data.Substring(startIndex, (endIndex == -1) ? (data.Length - startIndex) : (endIndex - startIndex)).Split(new char[] { ',' });
                int[] values = new int[strArray.Length];
                for (int i = 0; i < strArray.Length; i++)
                {
                    values[i] = new IntegerValue(strArray[i]).IntegerData;
                }
                return values;
            }
            return new int[0];
        }

        /// <summary>
        /// Joins the values with commas after Convert.ToInt32, so any element type Convert accepts
        /// works; for example, {1, 15} gives 1,15. Null or empty input returns an empty string.
        /// </summary>
        private string SaveIntArray<TInput>(TInput[] data)
        {
            if ((data == null) || (data.Length == 0))
            {
                return "";
            }
            StringBuilder builder = new StringBuilder();
            foreach (TInput local in data)
            {
                builder.AppendFormat("{0},", Convert.ToInt32(local));
            }
            if (builder.Length > 0)
            {
                builder.Remove(builder.Length - 1, 1);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Maps a day to its two-letter iCalendar code. A DayOfWeek value outside Sunday to
        /// Saturday, such as one cast from 7, throws ArgumentException.
        /// </summary>
        private string DayOfWeekToString(DayOfWeek day)
        {
            DayOfWeek local = day;
            switch (local)
            {
                case DayOfWeek.Monday:
                    return "MO";

                case DayOfWeek.Tuesday:
                    return "TU";

                case DayOfWeek.Wednesday:
                    return "WE";

                case DayOfWeek.Thursday:
                    return "TH";

                case DayOfWeek.Friday:
                    return "FR";

                case DayOfWeek.Saturday:
                    return "SA";

                case DayOfWeek.Sunday:
                    return "SU";
            }
            throw new ArgumentException(ValueTypes.TheICalendarComposerFailed);
        }

        /// <summary>
        /// The reverse of DayOfWeekToString. Matching is exact and case-sensitive, so mo, a null
        /// string or any other text throws FormatException.
        /// </summary>
        private DayOfWeek DayOfWeekFromString(string day)
        {
            string str = day;
            if (str != null)
            {
                if (!(str == "MO"))
                {
                    if (str == "TU")
                    {
                        return DayOfWeek.Tuesday;
                    }
                    if (str == "WE")
                    {
                        return DayOfWeek.Wednesday;
                    }
                    if (str == "TH")
                    {
                        return DayOfWeek.Thursday;
                    }
                    if (str == "FR")
                    {
                        return DayOfWeek.Friday;
                    }
                    if (str == "SA")
                    {
                        return DayOfWeek.Saturday;
                    }
                    if (str == "SU")
                    {
                        return DayOfWeek.Sunday;
                    }
                }
                else
                {
                    return DayOfWeek.Monday;
                }
            }
            throw new FormatException(ValueTypes.TheICalendarRecurrence4);
        }

        /// <summary>
        /// Two RecurValue objects are equal when their composed text matches, so equality follows
        /// the rule content, not the original input string. Any other object is left to the base
        /// comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            RecurValue cvalue = obj as RecurValue;
            if (cvalue != null)
            {
                return (cvalue.Data == this.Data);
            }
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // Hashes the composed text, so RecurValues that are equal under Equals get equal hash
            // codes.
            return this.Data.GetHashCode();
        }

        public override object Clone()
        {
            // The copy is built from the composed text, not from the rule object, so it never
            // shares a rule instance with this value.
            return new RecurValue(Data);
        }
    }
}
