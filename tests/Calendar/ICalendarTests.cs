/*
 * Tests the iCalendar parser and composer on a shared calendar text. The text holds a Prague time
 * zone, a weekly master event with an exception date, an alarm and an attendee, an override of one
 * occurrence, and an all-day event with a long non-ASCII description. The main test parses this
 * text and checks single values. It then composes the calendar and parses it again: the second
 * composition must give identical text, and each component must compare equal. The other tests
 * cover line folding, a zero alarm trigger, unknown blocks, adding time zones, free/busy periods,
 * attendee delegation, and keeping an event's length when an update moves it.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using MailClient.iCalendar;
using Xunit;

namespace MailClient.Tests.Calendar
{
    public class ICalendarTests
    {
        /// <summary>
        /// The second VEVENT has the same UID as the first and adds a RECURRENCE-ID, so it
        /// overrides the third Monday of the series. The DESCRIPTION continues on a line that
        /// starts with a space, so the parser must unfold it. The organizer's CN is quoted because
        /// it contains a comma.
        /// </summary>
        private const string Ics =
            "BEGIN:VCALENDAR\r\n" +
            "VERSION:2.0\r\n" +
            "PRODID:-//Test//Test//EN\r\n" +
            TimeZoneTests.PragueZone +
            "BEGIN:VEVENT\r\n" +
            "UID:weekly@example.org\r\n" +
            "DTSTAMP:20240101T080000Z\r\n" +
            "DTSTART;TZID=Europe/Prague:20240108T100000\r\n" +
            "DTEND;TZID=Europe/Prague:20240108T110000\r\n" +
            "RRULE:FREQ=WEEKLY;COUNT=10;BYDAY=MO\r\n" +
            "EXDATE;TZID=Europe/Prague:20240115T100000\r\n" +
            "SUMMARY:Team meeting\\, weekly\r\n" +
            "ORGANIZER;CN=\"Doe, Jane\":mailto:jane@example.org\r\n" +
            "ATTENDEE;CN=Bob;PARTSTAT=NEEDS-ACTION;RSVP=TRUE:mailto:bob@example.org\r\n" +
            "BEGIN:VALARM\r\nACTION:DISPLAY\r\nTRIGGER:-PT15M\r\nDESCRIPTION:Reminder\r\nEND:VALARM\r\n" +
            "END:VEVENT\r\n" +
            "BEGIN:VEVENT\r\n" +
            "UID:weekly@example.org\r\n" +
            "DTSTAMP:20240101T080000Z\r\n" +
            "RECURRENCE-ID;TZID=Europe/Prague:20240122T100000\r\n" +
            "DTSTART;TZID=Europe/Prague:20240122T140000\r\n" +
            "DTEND;TZID=Europe/Prague:20240122T150000\r\n" +
            "SUMMARY:Team meeting (moved)\r\n" +
            "END:VEVENT\r\n" +
            "BEGIN:VEVENT\r\n" +
            "UID:allday@example.org\r\n" +
            "DTSTAMP:20240101T080000Z\r\n" +
            "DTSTART;VALUE=DATE:20240301\r\n" +
            "DTEND;VALUE=DATE:20240302\r\n" +
            "DESCRIPTION:A long description with accents – žluťoučký kůň úpěl ďábelské ódy – that must be folded\r\n" +
            " at 75 octets.\r\n" +
            "END:VEVENT\r\n" +
            "END:VCALENDAR\r\n";

        private static MailClient.iCalendar.Calendar Parse(string text)
        {
            return new MailClient.iCalendar.Calendar(new MemoryStream(Encoding.UTF8.GetBytes(text)));
        }

        [Fact]
        public void IcsParsesIntoCalendarAndComposesBackToTheSameCalendar()
        {
            MailClient.iCalendar.Calendar calendar = Parse(Ics);

            // Only the three events count here; the VTIMEZONE is reached through GetTimeZone
            // instead.
            Assert.Equal(3, calendar.ScheduleComponents.Count);
            Assert.NotNull(calendar.GetTimeZone("Europe/Prague"));
            Event master = calendar.GetFirstEvent();
            Assert.Equal("Team meeting, weekly", master.Summary);
            // Start stays the local wall time, 10:00, with the zone kept apart in StartTzId,
            // rather than being converted to UTC.
            Assert.Equal(new DateTime(2024, 1, 8, 10, 0, 0), master.Start);
            Assert.Equal("Europe/Prague", master.StartTzId);
            Assert.Equal(10, master.Recurrence.Count);
            Assert.Equal(new DateTime(2024, 1, 15, 10, 0, 0), master.ExceptionDates.Single().Key);
            // TRIGGER:-PT15M becomes a negative TimeSpan, meaning 15 minutes before the start.
            Assert.Equal(TimeSpan.FromMinutes(-15), master.GetFirstAlarm().TriggerDuration);
            Assert.Equal("Doe, Jane", master.OrganizerDisplayName);
            // The override's recurrence id is 10:00 in Prague in winter, so 09:00 UTC.
            ScheduleComponent moved = calendar.ScheduleComponents[1];
            Assert.Equal(new DateTime(2024, 1, 22, 9, 0, 0), ScheduleComponent.GetUtcRecurrenceId(calendar, moved));

            string composed = calendar.Compose();
            MailClient.iCalendar.Calendar reparsed = Parse(composed);

            // Equal text from a second compose shows that composing is stable. Comparing the
            // components with empty ignore lists shows that no property changed its meaning.
            Assert.Equal(composed, reparsed.Compose());
            for (int i = 0; i < 3; i++)
            {
                Assert.Empty(IcalendarComparison.CompareComponents(calendar.ScheduleComponents[i], reparsed.ScheduleComponents[i],
                    new string[0], new string[0]));
            }
            Assert.Equal(calendar.ScheduleComponents[2].Description, reparsed.ScheduleComponents[2].Description);
            // StartIsDate must survive the round trip so the all-day event is not written back as
            // a date-time.
            Assert.True(reparsed.ScheduleComponents[2].StartIsDate);
        }

        [Fact]
        public void ComposedLinesAreFoldedAtSeventyFiveOctets()
        {
            string composed = Parse(Ics).Compose();

            // Splitting on CRLF yields every physical line, continuation lines included. Bytes are
            // counted in UTF-8 because the limit is in octets and the accented description uses
            // multi-byte characters.
            foreach (string line in composed.Split(new[] { "\r\n" }, StringSplitOptions.None))
                Assert.True(Encoding.UTF8.GetByteCount(line) <= 75, line);
            // A CRLF followed by a space proves that folding happened at all, not just that every
            // line was short.
            Assert.Contains("\r\n ", composed);
        }

        [Fact]
        public void AReminderAtTheStartIsWrittenWithAZeroTrigger()
        {
            // Builds a minimal calendar with one bare event; the alarm is added to it as a child
            // component.
            MailClient.iCalendar.Calendar calendar = Parse("BEGIN:VCALENDAR\r\nVERSION:2.0\r\nBEGIN:VEVENT\r\nUID:a\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n");
            Alarm alarm = new Alarm();
            calendar.GetFirstEvent().Components.Add(alarm);
            // As ScheduleConvert writes a reminder with no advance.
            alarm.TriggerDuration = TimeSpan.Zero;
            alarm.Related = "START";

            // A zero advance must still be written, as PT0S with RELATED=START, not dropped.
            Assert.Contains("TRIGGER;RELATED=START:PT0S\r\n", calendar.Compose());
        }

        [Fact]
        public void UnknownBlocksAreKeptAndNestedOnesAreSkippedWhereTheParentTakesNone()
        {
            // X-VENDOR at calendar level is kept with its property. X-INNER inside the event is
            // skipped together with the block nested in it, and parsing resumes so the SUMMARY
            // after it is still read.
            MailClient.iCalendar.Calendar calendar = Parse(
                "BEGIN:VCALENDAR\r\nVERSION:2.0\r\n" +
                "BEGIN:X-VENDOR\r\nX-A:1\r\nEND:X-VENDOR\r\n" +
                "BEGIN:VEVENT\r\nUID:a\r\nBEGIN:X-INNER\r\nBEGIN:X-INNER\r\nX-B:2\r\nEND:X-INNER\r\nEND:X-INNER\r\nSUMMARY:after\r\nEND:VEVENT\r\n" +
                "END:VCALENDAR\r\n");

            Assert.Equal("X-VENDOR", calendar.Components[0].Name);
            Assert.Equal("1", calendar.Components[0].Properties.Find("X-A").Values[0].Data);
            Event ev = calendar.GetFirstEvent();
            Assert.Empty(ev.Components);
            Assert.Equal("after", ev.Summary);
        }

        [Fact]
        public void AddTimeZoneAddsEachZoneOnceBeforeTheEvents()
        {
            MailClient.iCalendar.Calendar source = Parse(Ics);
            MailClient.iCalendar.Calendar calendar = new MailClient.iCalendar.Calendar();
            calendar.Components.Add(new Event());

            // The same zone is added twice but must appear once. It is placed at index 0, ahead of
            // the existing event, and is a different object from the source's instance.
            calendar.AddTimeZone(source.GetTimeZone("Europe/Prague"));
            calendar.AddTimeZone(source.GetTimeZone("Europe/Prague"));

            Assert.Equal(2, calendar.Components.Count);
            Assert.IsType<MailClient.iCalendar.TimeZone>(calendar.Components[0]);
            Assert.NotSame(source.GetTimeZone("Europe/Prague"), calendar.Components[0]);
        }

        [Fact]
        public void FreebusyLinesWithSeveralPeriodsGiveOnePeriodEach()
        {
            // One FREEBUSY line carries two periods: the first as start plus duration, the second
            // as start/end.
            MailClient.iCalendar.Calendar calendar = Parse(
                "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nBEGIN:VFREEBUSY\r\n" +
                "DTSTART:20240101T000000Z\r\nDTEND:20240102T000000Z\r\n" +
                "FREEBUSY;FBTYPE=BUSY-TENTATIVE:20240101T090000Z/PT1H,20240101T130000Z/20240101T143000Z\r\n" +
                "END:VFREEBUSY\r\nEND:VCALENDAR\r\n");

            MailClient.Schedule.Freebusy.Freebusy freebusy = new MailClient.Schedule.Freebusy.Freebusy(
                (MailClient.iCalendar.Freebusy)calendar.Components.Find("VFREEBUSY"));
            var periods = freebusy.Periods.ToList();

            Assert.Equal(new DateTime(2024, 1, 1), freebusy.StartUtc);
            Assert.Equal(2, periods.Count);
            // The first end is derived: 09:00 UTC plus PT1H gives 10:00.
            Assert.Equal(new DateTime(2024, 1, 1, 10, 0, 0), periods[0].EndUtc);
            Assert.Equal(new DateTime(2024, 1, 1, 14, 30, 0), periods[1].EndUtc);
            Assert.Equal(MailClient.Schedule.Freebusy.StandardFreebusyType.BusyTentative, periods[1].Type.Type);
        }

        [Fact]
        public void AnAttendeeDelegationIsReadAgainAfterTheAttendeesAreWritten()
        {
            Event ev = Parse("BEGIN:VCALENDAR\r\nVERSION:2.0\r\nBEGIN:VEVENT\r\nUID:a\r\nATTENDEE;CN=Bob:mailto:bob@example.org\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n").GetFirstEvent();
            // DELEGATED-TO is added to the raw property only. Assigning Attendees from its own
            // list writes the attendees back and reads them again, so the delegate must appear
            // with mailto: removed.
            ev.Properties.Find("ATTENDEE").Parameters.Add(new Parameter("DELEGATED-TO", new CalAddressValue("mailto:carol@example.org")));

            ev.Attendees = ev.Attendees.ToList();

            Assert.Equal(new[] { "carol@example.org" }, ev.Attendees.Single().DelegatedTo);
        }

        [Fact]
        public void AWeeklyEventWithADurationKeepsItsLengthWhenAnUpdateMovesIt()
        {
            // The event uses DURATION rather than DTEND. The update moves DTSTART by one day, and
            // the recurrence length must stay one hour, taken from DURATION.
            const string weekly =
                "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//Test//Test//EN\r\n" +
                "BEGIN:VEVENT\r\nUID:standup@example.org\r\nDTSTAMP:20240301T080000Z\r\n" +
                "DTSTART:20240305T090000Z\r\nDURATION:PT1H\r\nRRULE:FREQ=WEEKLY;COUNT=4\r\nSUMMARY:Stand-up\r\n" +
                "END:VEVENT\r\nEND:VCALENDAR\r\n";
            MailClient.iCalendar.Calendar first = Parse(weekly);
            MailClient.Schedule.Event.EventComposer item = new MailClient.Schedule.Event.EventComposer(first, first.GetFirstEvent(), null);
            MailClient.iCalendar.Calendar moved = Parse(weekly.Replace("20240305T090000Z", "20240306T090000Z"));

            item.UpdateObject(moved, moved.GetFirstEvent());

            Assert.Equal(TimeSpan.FromHours(1), item.Recurrence.RecurrenceDuration);
        }
    }
}
