/*
 * Tests that calendar events written into a profile can be read back from it in a later step. Each
 * test gets a new profile path, then passes that same path to two ProfileDomain.Run calls: a store
 * step, then a check step. The store steps parse iCalendar text, wrap its first schedule component
 * in an EventComposer, and add an EventItem to a new "Calendar" event folder under Local.Root. The
 * check steps find that folder by name with Local.Get, set Boundaries to a June 2021 window, and
 * assert on the items the collection yields.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using MailClient.iCalendar;
using MailClient.Schedule.Recurrence;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Event;
using Xunit;

namespace MailClient.Tests.Storage
{
    public class EventTests
    {
        /// <summary>
        /// The weekly rule with COUNT=5 from 7 June gives 7, 14, 21 and 28 June and 5 July. EXDATE
        /// drops 21 June, so four starts remain.
        /// </summary>
        private const string Ics =
            "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//test//EN\r\n" +
            "BEGIN:VEVENT\r\nUID:weekly-1@example.org\r\nDTSTAMP:20210601T000000Z\r\n" +
            "DTSTART:20210607T100000Z\r\nDTEND:20210607T110000Z\r\nSUMMARY:Team meeting\r\n" +
            "RRULE:FREQ=WEEKLY;COUNT=5\r\nEXDATE:20210621T100000Z\r\n" +
            "END:VEVENT\r\nEND:VCALENDAR\r\n";

        [Fact]
        public void WeeklyEventWithAnExceptionIsReadInAWindowAfterReopening()
        {
            string profile = ProfileDomain.NewProfile();
            // Store and the check step run in separate Run calls on the same path, so the check
            // can only see what Store put into the profile.
            ProfileDomain.Run(profile, Store);
            ProfileDomain.Run(profile, Check);
        }

        private static void Store()
        {
            Folder folder = Local.Root.CreateFolder(new Folder(FolderType.Event, "Calendar"));
            MailClient.iCalendar.Calendar calendar = new MailClient.iCalendar.Calendar(new MemoryStream(Encoding.UTF8.GetBytes(Ics)));
            folder.EventItems.Add(new EventItem(new MailClient.Schedule.Event.EventComposer(calendar, (MailClient.iCalendar.Event)calendar.GetFirstScheduleComponent(), null), null, null));
        }

        private static void Check()
        {
            EventItemCollection items = Local.Get("Calendar").EventItems;
            // The window runs from 1 June to 30 June, midnight UTC. Of 7, 14, 28 June and 5 July,
            // only 5 July falls outside it, which leaves three occurrences.
            items.Boundaries = new[] { new TimeInterval(new DateTime(2021, 6, 1, 0, 0, 0, DateTimeKind.Utc), new DateTime(2021, 6, 30, 0, 0, 0, DateTimeKind.Utc)) };
            DateTime[] starts = items.Select(e => e.StartUtc).OrderBy(d => d).ToArray();
            // The starts are sorted before their days are compared, so the test does not depend on
            // the order the collection yields them.
            Assert.Equal(new[] { 7, 14, 28 }, starts.Select(d => d.Day).ToArray());
            Assert.All(items, e => Assert.Equal("Team meeting", e.Summary));
        }

        /// <summary>
        /// One attendee and no RRULE, so the window holds exactly one item with exactly one
        /// attendee.
        /// </summary>
        private const string IcsWithAttendee =
            "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//test//EN\r\n" +
            "BEGIN:VEVENT\r\nUID:review-1@example.org\r\nDTSTAMP:20210601T000000Z\r\n" +
            "DTSTART:20210608T100000Z\r\nDTEND:20210608T110000Z\r\nSUMMARY:Review\r\n" +
            "ATTENDEE;CN=Bob:mailto:bob@example.org\r\n" +
            "END:VEVENT\r\nEND:VCALENDAR\r\n";

        [Fact]
        public void AttendeeDelegatesAreReadAfterReopening()
        {
            string profile = ProfileDomain.NewProfile();
            ProfileDomain.Run(profile, StoreDelegated);
            ProfileDomain.Run(profile, CheckDelegated);
        }

        private static void StoreDelegated()
        {
            Folder folder = Local.Root.CreateFolder(new Folder(FolderType.Event, "Calendar"));
            MailClient.iCalendar.Calendar calendar = new MailClient.iCalendar.Calendar(new MemoryStream(Encoding.UTF8.GetBytes(IcsWithAttendee)));
            MailClient.Schedule.Event.EventComposer composer = new MailClient.Schedule.Event.EventComposer(calendar, (MailClient.iCalendar.Event)calendar.GetFirstScheduleComponent(), null);
            // Single() needs exactly one attendee, the one ATTENDEE line. DelegatedTo is set
            // before Add, so the item that is stored carries it.
            composer.Attendees.Single().DelegatedTo = new[] { "carl@example.org", "dora@example.org" };
            folder.EventItems.Add(new EventItem(composer, null, null));
        }

        private static void CheckDelegated()
        {
            EventItemCollection items = Local.Get("Calendar").EventItems;
            items.Boundaries = new[] { new TimeInterval(new DateTime(2021, 6, 1, 0, 0, 0, DateTimeKind.Utc), new DateTime(2021, 6, 30, 0, 0, 0, DateTimeKind.Utc)) };
            // The two addresses are compared in the order they were set.
            Assert.Equal(new[] { "carl@example.org", "dora@example.org" }, items.Single().Attendees.Single().DelegatedTo);
        }

        [Fact]
        public void LookingAnEventUpByUidKeepsTheWindowOfTheCalendar()
        {
            string profile = ProfileDomain.NewProfile();
            ProfileDomain.Run(profile, Store);
            ProfileDomain.Run(profile, FindByUid);
        }

        private static void FindByUid()
        {
            EventItemCollection items = Local.Get("Calendar").EventItems;
            TimeInterval[] june = new[] { new TimeInterval(new DateTime(2021, 6, 1, 0, 0, 0, DateTimeKind.Utc), new DateTime(2021, 6, 30, 0, 0, 0, DateTimeKind.Utc)) };
            items.Boundaries = june;

            // The lookup's result is not used. The test checks that Boundaries is still the same
            // array instance and that the same three June occurrences are still yielded.
            items.FindScheduleObject("weekly-1@example.org");

            Assert.Same(june, items.Boundaries);
            Assert.Equal(new[] { 7, 14, 28 }, items.Select(e => e.StartUtc.Day).OrderBy(d => d).ToArray());
        }

        [Fact]
        public void AnOccurrenceOfAWeeklyEventIsCopied()
        {
            string profile = ProfileDomain.NewProfile();
            ProfileDomain.Run(profile, Store);
            ProfileDomain.Run(profile, CopyOccurrence);
        }

        private static void CopyOccurrence()
        {
            EventItemCollection items = Local.Get("Calendar").EventItems;
            items.Boundaries = new[] { new TimeInterval(new DateTime(2021, 6, 1, 0, 0, 0, DateTimeKind.Utc), new DateTime(2021, 6, 30, 0, 0, 0, DateTimeKind.Utc)) };
            // This needs exactly one occurrence whose start falls on the 14th, and the weekly rule
            // gives one.
            EventItem occurrence = items.Single(e => e.StartUtc.Day == 14);

            // The copy is built from a single occurrence, and its start must equal that
            // occurrence's start.
            EventItem copy = new EventItem(occurrence);

            Assert.Equal("Team meeting", copy.Summary);
            Assert.Equal(occurrence.StartUtc, copy.StartUtc);
        }
    }
}
