/*
 * Checks that a time zone parsed from iCalendar VTIMEZONE text converts wall time to UTC and back,
 * including around daylight-saving changes and across dated onsets that have no rules. It also
 * checks that the Local zone and conversion into it agree with the system's own zone. Each zone is
 * read from an in-memory UTF-8 stream by CalendarStreamReader, parsed into an iCalendar TimeZone
 * and wrapped in the client's TimeZoneInfo. The alias makes TimeZoneInfo mean the client's type,
 * so the system's type is written in full.
 */
using System;
using System.IO;
using System.Text;
using MailClient.iCalendar;
using Xunit;
using TimeZoneInfo = MailClient.TimeZone.TimeZoneInfo;

namespace MailClient.Tests.Calendar
{
    public class TimeZoneTests
    {
        /// <summary>
        /// Daylight (+0200) starts on the last Sunday of March at 02:00. Standard (+0100) returns
        /// on the last Sunday of October at 03:00.
        /// </summary>
        internal const string PragueZone =
            "BEGIN:VTIMEZONE\r\n" +
            "TZID:Europe/Prague\r\n" +
            "BEGIN:DAYLIGHT\r\n" +
            "TZOFFSETFROM:+0100\r\nTZOFFSETTO:+0200\r\nTZNAME:CEST\r\n" +
            "DTSTART:19700329T020000\r\nRRULE:FREQ=YEARLY;BYMONTH=3;BYDAY=-1SU\r\n" +
            "END:DAYLIGHT\r\n" +
            "BEGIN:STANDARD\r\n" +
            "TZOFFSETFROM:+0200\r\nTZOFFSETTO:+0100\r\nTZNAME:CET\r\n" +
            "DTSTART:19701025T030000\r\nRRULE:FREQ=YEARLY;BYMONTH=10;BYDAY=-1SU\r\n" +
            "END:STANDARD\r\n" +
            "END:VTIMEZONE\r\n";

        private static TimeZoneInfo Prague()
        {
            CalendarStreamReader reader = new CalendarStreamReader(new MemoryStream(Encoding.UTF8.GetBytes(PragueZone)));
            return new TimeZoneInfo(new MailClient.iCalendar.TimeZone(reader, true));
        }

        /// <summary>
        /// 2024-03-31 and 2024-10-27 are the last Sundays of March and October. In March, 01:30 is
        /// still at +0100 and 03:30 is already at +0200. In October, 03:30 is back at +0100. Every
        /// case stays out of the skipped and the repeated hour, so each conversion has exactly one
        /// answer in both directions.
        /// </summary>
        [Theory]
        [InlineData("2024-01-15T12:00", "2024-01-15T11:00")]
        [InlineData("2024-07-01T12:00", "2024-07-01T10:00")]
        [InlineData("2024-03-31T01:30", "2024-03-31T00:30")]
        [InlineData("2024-03-31T03:30", "2024-03-31T01:30")]
        [InlineData("2024-10-27T03:30", "2024-10-27T02:30")]
        public void VtimezoneConvertsWallTimeToUtcAndBack(string wall, string utc)
        {
            TimeZoneInfo prague = Prague();
            DateTime wallTime = DateTime.Parse(wall);
            DateTime utcTime = DateTime.Parse(utc);

            Assert.Equal(utcTime, prague.ConvertTimeToUtc(wallTime));
            Assert.Equal(wallTime, prague.ConvertTimeFromUtc(utcTime));
        }

        /// <summary>
        /// A zone whose offset changed once, with no rules: a time before the change keeps the
        /// offset of the first onset.
        /// </summary>
        [Fact]
        public void AZoneWithSingleOnsetsUsesTheOneInForceAtTheTime()
        {
            // Two STANDARD onsets with no RRULE: +0300 from 1970, then +0400 from 2011-03-27
            // 02:00.
            string zone =
                "BEGIN:VTIMEZONE\r\nTZID:Europe/Moscow\r\n" +
                "BEGIN:STANDARD\r\nTZOFFSETFROM:+0300\r\nTZOFFSETTO:+0300\r\nDTSTART:19700101T000000\r\nEND:STANDARD\r\n" +
                "BEGIN:STANDARD\r\nTZOFFSETFROM:+0300\r\nTZOFFSETTO:+0400\r\nDTSTART:20110327T020000\r\nEND:STANDARD\r\n" +
                "END:VTIMEZONE\r\n";
            TimeZoneInfo moscow = new TimeZoneInfo(new MailClient.iCalendar.TimeZone(new CalendarStreamReader(new MemoryStream(Encoding.UTF8.GetBytes(zone))), true));

            // In 2010 the first onset is in force, so 12:00 is 09:00 UTC. In 2012 the second onset
            // applies, so the same wall time is 08:00 UTC.
            Assert.Equal(new DateTime(2010, 1, 15, 9, 0, 0), moscow.ConvertTimeToUtc(new DateTime(2010, 1, 15, 12, 0, 0)));
            Assert.Equal(new DateTime(2010, 1, 15, 12, 0, 0), moscow.ConvertTimeFromUtc(new DateTime(2010, 1, 15, 9, 0, 0)));
            Assert.Equal(new DateTime(2012, 1, 15, 8, 0, 0), moscow.ConvertTimeToUtc(new DateTime(2012, 1, 15, 12, 0, 0)));
        }

        [Fact]
        public void LocalZoneFollowsTheSystemZone()
        {
            DateTime[] times = { new DateTime(2024, 1, 15, 12, 0, 0), new DateTime(2024, 7, 1, 12, 0, 0) };

            foreach (DateTime local in times)
            {
                // The system converter is given the time marked Local. The client's Local zone
                // gets the unmarked value.
                DateTime expected = System.TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(local, DateTimeKind.Local));
                Assert.Equal(expected, TimeZoneInfo.Local.ConvertTimeToUtc(local));
            }
        }

        [Fact]
        public void ParsedZoneConvertsIntoTheLocalZone()
        {
            DateTime wall = new DateTime(2024, 7, 1, 12, 0, 0);
            // Prague's 12:00 in July is 10:00 UTC. The expected value is that instant in the
            // machine's zone, so the test holds on any machine.
            DateTime expected = System.TimeZoneInfo.ConvertTimeFromUtc(new DateTime(2024, 7, 1, 10, 0, 0, DateTimeKind.Utc), System.TimeZoneInfo.Local);

            Assert.Equal(expected, Prague().ConvertTimeToLocalTimeZone(wall));
        }
    }
}
