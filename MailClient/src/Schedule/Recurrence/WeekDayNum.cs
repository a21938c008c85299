using System;

namespace MailClient.Schedule.Recurrence
{
    /// <summary>
    /// Represents a nth day of week (of a recurrence) parsed from the rule string ("WEEKDAYNUM" in RFC)
    /// </summary>
    /// <remarks>
    /// In set defined in the RFC, day is only a day and not DayModifier. That's because it doesn't make any sense to have third Monday+; we can simply have third Monday.
    /// </remarks>
    [Serializable]
    public struct WeekDayNum
    {
        /// <summary>
        /// Specifies the order or position in the month. "+1" means first occurence of day in month, "-1" last occurence of day in month
        /// </summary>
        public readonly int OrderWeek;
        /// <summary>
        /// Specifies the day this recurrence occurs. "Monday-Sunday"
        /// </summary>
        public readonly DayOfWeek Day;

        public WeekDayNum(int orderWeek, DayOfWeek day)
        {
            OrderWeek = orderWeek;
            Day = day;
        }

        public WeekDayNum(string stringRep)
        {
            // Expects the form written by ToString, such as "-1,1"; a semicolon is also accepted
            // as separator, and missing or non-numeric parts throw.
            string[] strFrags = stringRep.Split(new char[] { ';', ',' });
            OrderWeek = int.Parse(strFrags[0]);
            // The day is stored as the numeric DayOfWeek value, so 0 is Sunday and 1 is Monday.
            Day = (DayOfWeek) int.Parse(strFrags[1]);
        }

        public override string ToString()
        {
            // Written as order, comma, day number, which the string constructor reads back.
            return OrderWeek + "," + (int)Day;
        } 
    }
}
