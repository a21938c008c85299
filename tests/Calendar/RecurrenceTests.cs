/*
 * Tests RecurrenceRuleComposer expansion. Each rule is built from an RRULE text and a floating
 * start with a one-hour length, then expanded within time intervals and a maximum number of
 * occurrences. The cases cover standard examples, an inclusive UNTIL, exception and overridden
 * ids, windows with and without overlap, the BoundariesChanged event, and a rule that can never
 * match.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MailClient.iCalendar;
using MailClient.Schedule.Recurrence;
using Xunit;

namespace MailClient.Tests.Calendar
{
    public class RecurrenceTests
    {
        /// <summary>
        /// A single interval over every DateTime, so only the rule and the maximum limit the
        /// expansion.
        /// </summary>
        private static readonly TimeInterval[] Always = { new TimeInterval(DateTime.MinValue, DateTime.MaxValue) };

        /// <summary>
        /// The fixed one-hour duration matters to the overlap and boundary tests, where an
        /// occurrence's end is start plus one hour.
        /// </summary>
        internal static RecurrenceRuleComposer Rule(string dtStart, string rrule)
        {
            RecurrenceRuleComposer rule = new RecurrenceRuleComposer(null, new RecurValue(rrule).Rule);
            rule.RecurrenceStart = Time(dtStart);
            rule.RecurrenceDuration = TimeSpan.FromHours(1);
            return rule;
        }

        /// <summary>
        /// Parses to minute precision with no zone, so the resulting DateTime has Unspecified kind,
        /// which the tests treat as floating time.
        /// </summary>
        private static DateTime Time(string text)
        {
            return DateTime.ParseExact(text, "yyyyMMdd'T'HHmm", CultureInfo.InvariantCulture);
        }

        private static string Format(IEnumerable<DateTime> times)
        {
            return string.Join(" ", times.Select(t => t.ToString("yyyyMMdd'T'HHmm", CultureInfo.InvariantCulture)));
        }

        // The examples of RFC 5545, 3.8.5.3, with the occurrences it lists (taken as floating times).
        [Theory]
        [InlineData("19970902T0900", "FREQ=DAILY;COUNT=10", 100,
            "19970902T0900 19970903T0900 19970904T0900 19970905T0900 19970906T0900 19970907T0900 19970908T0900 19970909T0900 19970910T0900 19970911T0900")]
        [InlineData("19970902T0900", "FREQ=WEEKLY;COUNT=10;WKST=SU;BYDAY=TU,TH", 100,
            "19970902T0900 19970904T0900 19970909T0900 19970911T0900 19970916T0900 19970918T0900 19970923T0900 19970925T0900 19970930T0900 19971002T0900")]
        [InlineData("19970901T0900", "FREQ=WEEKLY;INTERVAL=2;UNTIL=19971224T000000Z;WKST=SU;BYDAY=MO,WE,FR", 100,
            "19970901T0900 19970903T0900 19970905T0900 19970915T0900 19970917T0900 19970919T0900 19970929T0900 19971001T0900 19971003T0900 " +
            "19971013T0900 19971015T0900 19971017T0900 19971027T0900 19971029T0900 19971031T0900 19971110T0900 19971112T0900 19971114T0900 " +
            "19971124T0900 19971126T0900 19971128T0900 19971208T0900 19971210T0900 19971212T0900 19971222T0900")]
        [InlineData("19970905T0900", "FREQ=MONTHLY;UNTIL=19971224T000000Z;BYDAY=1FR", 100,
            "19970905T0900 19971003T0900 19971107T0900 19971205T0900")]
        [InlineData("19970928T0900", "FREQ=MONTHLY;BYMONTHDAY=-3", 6,
            "19970928T0900 19971029T0900 19971128T0900 19971229T0900 19980129T0900 19980226T0900")]
        [InlineData("19970904T0900", "FREQ=MONTHLY;COUNT=3;BYDAY=TU,WE,TH;BYSETPOS=3", 100,
            "19970904T0900 19971007T0900 19971106T0900")]
        [InlineData("19970929T0900", "FREQ=MONTHLY;BYDAY=MO,TU,WE,TH,FR;BYSETPOS=-2", 7,
            "19970929T0900 19971030T0900 19971127T0900 19971230T0900 19980129T0900 19980226T0900 19980330T0900")]
        [InlineData("19970902T0900", "FREQ=MONTHLY;BYDAY=FR;BYMONTHDAY=13", 5,
            "19980213T0900 19980313T0900 19981113T0900 19990813T0900 20001013T0900")]
        [InlineData("19970610T0900", "FREQ=YEARLY;COUNT=10;BYMONTH=6,7", 100,
            "19970610T0900 19970710T0900 19980610T0900 19980710T0900 19990610T0900 19990710T0900 20000610T0900 20000710T0900 20010610T0900 20010710T0900")]
        [InlineData("19970313T0900", "FREQ=YEARLY;BYMONTH=3;BYDAY=TH", 11,
            "19970313T0900 19970320T0900 19970327T0900 19980305T0900 19980312T0900 19980319T0900 19980326T0900 19990304T0900 19990311T0900 19990318T0900 19990325T0900")]
        [InlineData("19970519T0900", "FREQ=YEARLY;BYDAY=20MO", 3,
            "19970519T0900 19980518T0900 19990517T0900")]
        [InlineData("19970512T0900", "FREQ=YEARLY;BYWEEKNO=20;BYDAY=MO", 3,
            "19970512T0900 19980511T0900 19990517T0900")]
        [InlineData("19970902T0900", "FREQ=HOURLY;INTERVAL=3;UNTIL=19970902T170000Z", 100,
            "19970902T0900 19970902T1200 19970902T1500")]
        public void ExpansionGivesTheOccurrencesRfc5545Lists(string dtStart, string rrule, int max, string expected)
        {
            // For rules without COUNT or UNTIL, max stops an otherwise endless series; 100 is used
            // where the rule ends by itself first.
            Assert.Equal(expected, Format(Rule(dtStart, rrule).GenerateOccurrences(Always, max)));
        }

        [Fact]
        public void UntilWithoutCountEndsTheDailyRuleInclusively()
        {
            // 113 occurrences are 29 in September (2nd to 30th), 31, 30 and 23 in December. The
            // 24th would start at 09:00, after UNTIL at midnight, so the 23rd is the last.
            List<DateTime> occurrences = Rule("19970902T0900", "FREQ=DAILY;UNTIL=19971224T000000Z").GenerateOccurrences(Always, int.MaxValue);

            Assert.Equal(113, occurrences.Count);
            Assert.Equal(Time("19971223T0900"), occurrences.Last());
        }

        [Fact]
        public void ExceptionsAndOverriddenIdsAreLeftOutButStillCount()
        {
            // COUNT=5 covers the 1st to the 5th. The 2nd is an exception and the 4th is passed as
            // an overridden id. Both are left out but still use up the count, so the series ends
            // at the 5th with three occurrences.
            RecurrenceRuleComposer rule = Rule("20240101T1000", "FREQ=DAILY;COUNT=5");
            rule.ExceptionRecurrenceIds = new[] { Time("20240102T1000") };

            List<DateTime> occurrences = rule.GenerateOccurrences(Always, new[] { Time("20240104T1000") }, 100, false);

            Assert.Equal("20240101T1000 20240103T1000 20240105T1000", Format(occurrences));
        }

        [Fact]
        public void WindowKeepsOccurrencesStartingInItAndWithOverlapThoseStillRunning()
        {
            RecurrenceRuleComposer rule = Rule("20000103T0930", "FREQ=DAILY");
            // The window runs from 10:00 on the 5th to 10:00 on the 7th. Without overlap, the 5th
            // at 09:30 starts too early and is dropped. With overlap it runs until 10:30, so it is
            // kept, and a maximum of 1 keeps only it. Expansion must walk from a start 24 years
            // earlier to reach the window.
            TimeInterval[] window = { new TimeInterval(Time("20240105T1000"), Time("20240107T1000")) };

            Assert.Equal("20240106T0930 20240107T0930", Format(rule.GenerateOccurrences(window, null, 100, false)));
            Assert.Equal("20240105T0930 20240106T0930 20240107T0930", Format(rule.GenerateOccurrences(window, null, 100, true)));
            Assert.Equal("20240105T0930", Format(rule.GenerateOccurrences(window, null, 1, true)));
        }

        [Fact]
        public void BoundariesSpanTheSeriesAndAreOpenEndedWithoutCountOrUntil()
        {
            ItemBoundaryArgs bounded = null;
            // The third weekly occurrence starts at 10:00 on the 15th, and the one-hour duration
            // puts EndBoundary at 11:00.
            RecurrenceRuleComposer rule = Rule("20240101T1000", "FREQ=WEEKLY;COUNT=3");
            rule.BoundariesChanged += (sender, e) => bounded = e;
            rule.CalculateRuleBoundaries();

            Assert.Equal(Time("20240101T1000"), bounded.StartBoundary);
            Assert.Equal(Time("20240115T1100"), bounded.EndBoundary);

            ItemBoundaryArgs open = null;
            // The start falls on a Wednesday, which is not the first Monday, so StartBoundary is
            // the first real occurrence, in the next month. With no COUNT or UNTIL the end is
            // MaxValue.
            rule = Rule("20240103T1000", "FREQ=MONTHLY;BYDAY=1MO");
            rule.BoundariesChanged += (sender, e) => open = e;
            rule.CalculateRuleBoundaries();

            Assert.Equal(Time("20240205T1000"), open.StartBoundary);
            Assert.Equal(DateTime.MaxValue, open.EndBoundary);

            // A single item keeps its own start and end.
            rule = new RecurrenceRuleComposer(null);
            // A handler that throws fails the test if the event fires, so a composer with no rule
            // must raise nothing.
            rule.BoundariesChanged += (sender, e) => throw new InvalidOperationException();
            rule.CalculateRuleBoundaries();
        }

        [Fact]
        public void ImpossibleRulesEndInsteadOfRunningForever()
        {
            // February never has a 30th, so even with a maximum of 1 the expansion must stop and
            // return nothing.
            Assert.Empty(Rule("20240101T1000", "FREQ=YEARLY;BYMONTH=2;BYMONTHDAY=30").GenerateOccurrences(Always, 1));
        }
    }
}
