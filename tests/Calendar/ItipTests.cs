/*
 * Unit tests of the iTIP processing, run on in-memory stores with no server. Each participant gets
 * an ItipContext pairing a MemoryStore with their mail address. ItipProcessor.ProcessMessage
 * classifies an incoming calendar against that store, and PerformAction applies the chosen action,
 * changing the store and returning the calendar to send back, if any. Messages pass between
 * participants as composed text that is parsed again, so each step also goes through the iCalendar
 * text round trip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MailClient.Mail;
using MailClient.Schedule;
using MailClient.Schedule.Attendee;
using MailClient.Schedule.Event;
using MailClient.Schedule.Itip;
using Xunit;

namespace MailClient.Tests.Calendar
{
    public class ItipTests
    {
        // The calendar items of one user, found by UID as the iTIP processing asks for them.
        private class MemoryStore : ItipStore
        {
            /// <summary>
            /// Public so tests can inspect the store directly after an action changes it.
            /// </summary>
            public readonly List<IScheduleObject> Items = new List<IScheduleObject>();

            public IScheduleObject FindScheduleObject(string uid)
            {
                // Matches only items whose RecurrenceId is DateTime.MinValue, as for a
                // non-recurring event; the overload below matches one instance by its UTC
                // recurrence id.
                return Items.FirstOrDefault(i => i.ComponentUid == uid && i.RecurrenceId == DateTime.MinValue);
            }

            public IScheduleObject FindScheduleObject(string uid, DateTime recurrenceIdUtc)
            {
                return Items.FirstOrDefault(i => i.ComponentUid == uid && i.RecurrenceIdUtc == recurrenceIdUtc);
            }

            public IEnumerable<IScheduleObject> FindAll(string uid)
            {
                // ToList returns a copy, so a caller may remove items from the store while looping
                // over the result without invalidating the enumeration.
                return Items.Where(i => i.ComponentUid == uid).ToList();
            }

            public void AddScheduleObject(IScheduleObject item)
            {
                Items.Add(item);
            }

            public void RemoveScheduleObject(IScheduleObject item)
            {
                // List.Remove drops the first equal item and ignores one that is absent.
                Items.Remove(item);
            }
        }

        private const string Uid = "review-1@example.org";

        /// <summary>
        /// A non-recurring REQUEST at sequence 0, whose organizer is also an accepted chair
        /// attendee and whose second attendee still needs to act and is asked to reply.
        /// </summary>
        private const string Request =
            "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//Test//Test//EN\r\nMETHOD:REQUEST\r\n" +
            "BEGIN:VEVENT\r\nUID:" + Uid + "\r\nDTSTAMP:20240301T080000Z\r\nSEQUENCE:0\r\n" +
            "DTSTART:20240305T090000Z\r\nDTEND:20240305T100000Z\r\nSUMMARY:Design review\r\n" +
            "ORGANIZER;CN=Jane:mailto:jane@example.org\r\n" +
            "ATTENDEE;CN=Jane;ROLE=CHAIR;PARTSTAT=ACCEPTED:mailto:jane@example.org\r\n" +
            "ATTENDEE;CN=Bob;ROLE=REQ-PARTICIPANT;PARTSTAT=NEEDS-ACTION;RSVP=TRUE:mailto:bob@example.org\r\n" +
            "END:VEVENT\r\nEND:VCALENDAR\r\n";

        private static MailClient.iCalendar.Calendar Parse(string text)
        {
            return new MailClient.iCalendar.Calendar(new MemoryStream(Encoding.UTF8.GetBytes(text)));
        }

        /// <summary>
        /// Single throws when no attendee or more than one has the address, so the helper also
        /// checks there is exactly one.
        /// </summary>
        private static IAttendee Attendee(IScheduleObject item, string address)
        {
            return item.Attendees.Single(a => a.AttendeeAddress == address);
        }

        [Fact]
        public void RequestThenReplyThenCancelUpdateTheStoredEvents()
        {
            MemoryStore janeStore = new MemoryStore();
            MemoryStore bobStore = new MemoryStore();
            ItipContext jane = new ItipContext(janeStore, new MailAddress("jane@example.org"));
            ItipContext bob = new ItipContext(bobStore, new MailAddress("bob@example.org"));
            MailClient.iCalendar.Calendar sent = Parse(Request);
            // The organizer's store starts with her own copy of the event, so processing the reply
            // later has an item to update.
            janeStore.AddScheduleObject(new EventComposer(sent, sent.GetFirstEvent(), null));

            // Bob accepts the invitation: the event is stored and the reply carries only him.
            ItipMessage request = ItipProcessor.ProcessMessage(Parse(Request), Uid, bob);
            Assert.Equal(ItipType.RequestAll, request.Type);
            Assert.Equal(ItipMessageItemType.RequestInvite, request.MasterItem.Type);
            // Accepting stores the event in the attendee's store and returns the REPLY calendar to
            // send.
            MailClient.iCalendar.Calendar reply = ItipProcessor.PerformAction(request, new ItipAction(ItipActionType.ReplyAccept));

            IScheduleObject bobEvent = bobStore.Items.Single();
            Assert.Equal("Design review", bobEvent.Summary);
            // The expected DateTime has Unspecified kind, but DateTime equality compares ticks
            // only, so it still matches the UTC start.
            Assert.Equal(new DateTime(2024, 3, 5, 9, 0, 0), bobEvent.StartUtc);
            Assert.Equal("REPLY", reply.Method);
            // The reply holds only the replying attendee, with status accepted.
            Assert.Equal(StandardAttendeePartStatus.Accepted, reply.GetFirstEvent().Attendees.Single().PartStatus.PartStatus);

            // Jane reads the reply: Bob's participation in her copy becomes accepted.
            ItipMessage replied = ItipProcessor.ProcessMessage(Parse(reply.Compose()), Uid, jane);
            Assert.Equal(ItipType.Reply, replied.Type);
            Assert.Equal(ItipMessageItemType.Reply, replied.MasterItem.Type);
            // The reply updates the organizer's stored copy in place: the store still has one
            // item, in which the attendee is now accepted.
            Assert.Equal(StandardAttendeePartStatus.Accepted, Attendee(janeStore.Items.Single(), "bob@example.org").PartStatus.PartStatus);

            // Jane cancels: the cancellation outranks Bob's copy, which he then removes.
            MailClient.iCalendar.Calendar cancel = ItipProcessor.PerformAction(janeStore.Items.Single(), new ItipAction(ItipActionType.Cancel), jane);
            // This overload starts from a stored item and the sender's context rather than an
            // incoming message, and yields the CANCEL to send.
            Assert.Equal("CANCEL", cancel.Method);
            ItipMessage cancelled = ItipProcessor.ProcessMessage(Parse(cancel.Compose()), Uid, bob);
            Assert.Equal(ItipType.CancelAll, cancelled.Type);
            Assert.Equal(ItipMessageItemType.Cancel, cancelled.MasterItem.Type);
            // Remove returns null, as there is nothing to send back, and deletes the attendee's
            // copy from the store.
            Assert.Null(ItipProcessor.PerformAction(cancelled, new ItipAction(ItipActionType.Remove)));
            Assert.Empty(bobStore.Items);
        }

        [Fact]
        public void ChangedRequestIsARescheduleAndAnOlderOneIsOutdated()
        {
            MemoryStore bobStore = new MemoryStore();
            ItipContext bob = new ItipContext(bobStore, new MailAddress("bob@example.org"));
            // The attendee first accepts the sequence-0 request so the store holds it; moved
            // raises SEQUENCE to 1 and shifts start and end by one day.
            ItipProcessor.PerformAction(ItipProcessor.ProcessMessage(Parse(Request), Uid, bob), new ItipAction(ItipActionType.ReplyAccept));
            string moved = Request.Replace("SEQUENCE:0", "SEQUENCE:1").Replace("20240305T090000Z", "20240306T090000Z").Replace("20240305T100000Z", "20240306T100000Z");

            ItipMessage reschedule = ItipProcessor.ProcessMessage(Parse(moved), Uid, bob);
            // A higher sequence for a stored event is classed as a reschedule, and accepting it
            // changes the stored start instead of adding an item.
            Assert.Equal(ItipMessageItemType.RequestReschedule, reschedule.MasterItem.Type);
            ItipProcessor.PerformAction(reschedule, new ItipAction(ItipActionType.ReplyAccept));
            Assert.Equal(new DateTime(2024, 3, 6, 9, 0, 0), bobStore.Items.Single().StartUtc);

            // The first request, at sequence 0 and so older than the stored sequence 1, is classed
            // as outdated.
            Assert.Equal(ItipMessageItemType.Outdated, ItipProcessor.ProcessMessage(Parse(Request), Uid, bob).MasterItem.Type);
        }

        [Fact]
        public void AnItemMarkedProcessedIsNotMarkedAsADelegation()
        {
            ItipMessageItem item = ItipProcessor.ProcessMessage(Parse(Request), Uid, new ItipContext(new MemoryStore(), new MailAddress("bob@example.org"))).MasterItem;
            // Flags is a bit set; setting SchedulingProcessed must leave every Delegation bit
            // clear.
            item.Flags |= ItipMessageItemFlags.SchedulingProcessed;

            Assert.Equal((ItipMessageItemFlags)0, item.Flags & ItipMessageItemFlags.Delegation);
        }
    }
}
