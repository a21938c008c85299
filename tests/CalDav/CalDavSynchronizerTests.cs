/*
 * Integration tests that drive a CalDAV account against a local CalDAV server through the
 * CalDavProfile fixture. Each test takes its own server user, empties it with RawDav, creates
 * calendars, then builds, loads and brings the account online before checking folders. Changes are
 * made either on the server through RawDav or locally through a folder's item collections.
 * CalDavProfile.Synchronize then runs one pass and blocks until its completion callback fires.
 * Assertions compare the local items with the resource bodies RawDav reads back, and internal
 * protocol commands are invoked by reflection through CalDavProfile.Run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using MailClient.CalDav;
using MailClient.CalDav.QueryObjects;
using MailClient.iCalendar;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Event;
using MailClient.Storage.Query;
using Xunit;
using Folder = MailClient.Storage.Application.Folder;

namespace MailClient.Tests.CalDav
{
	/// <summary>
	/// A CalDAV account against radicale on 127.0.0.1: it finds its calendars and keeps their
	/// events in step with the server both ways.
	/// </summary>
	public class CalDavSynchronizerTests : IClassFixture<CalDavProfile>
	{
		/// <summary>
		/// Shared by all tests of the class through IClassFixture: its constructor starts the
		/// server and opens the test profile, and its Dispose takes every account it created
		/// offline.
		/// </summary>
		private readonly CalDavProfile profile;

		public CalDavSynchronizerTests(CalDavProfile profile)
		{
			this.profile = profile;
		}

		/// <summary>
		/// A user with one calendar "Work" and its account, online.
		/// </summary>
		private CalDavAccount Online(string user, out RawDav raw, out Folder work)
		{
			// Clear comes first so the user starts with no calendars; a leftover calendar would
			// add folders and upset the folder counts and single-item asserts.
			raw = this.profile.Raw(user);
			raw.Clear();
			raw.MakeCalendar("work/", "Work", "VEVENT");
			CalDavAccount account = this.profile.CreateAccount(user);
			CalDavProfile.GoOnline(account, 1);
			// The folder is found by the display name given in MKCALENDAR, joined to the account
			// folder's path with its delimiter, not by the resource path work/.
			work = Folder.GetFolder(account.AccountFolder.Path + account.AccountFolder.Delimiter + "Work");
			return account;
		}

		[Fact]
		public void GoingOnlineFindsTheCalendarsAndTheDefaultCalendar()
		{
			RawDav raw;
			Folder work;
			CalDavAccount account = this.Online("c1", out raw, out work);

			Assert.NotNull(work);
			// The folder type is a flags value, so a nonzero AND with Event shows the calendar was
			// taken as holding events.
			Assert.NotEqual(0, (int)(work.Type & FolderType.Event));
			Assert.Equal(work, account.GetSpecialFolder(SpecialFolderType.DefaultCalendar));
		}

		[Fact]
		public void AnEventPutOnTheServerAppearsLocally()
		{
			RawDav raw;
			Folder work;
			this.Online("c2", out raw, out work);
			// The resource is written straight to the server, so only the synchronization below
			// can bring it into the local folder.
			raw.Put("work/meeting.ics", CalDavProfile.Ics("meeting-1@example.org", "Planning"));

			CalDavProfile.Synchronize(work);

			// Events reads within a window around the day Ics writes, and the start must equal the
			// DTSTART that Ics puts in, in UTC.
			EventItem item = Assert.Single(CalDavProfile.Events(work));
			Assert.Equal("Planning", item.Summary);
			Assert.Equal(new DateTime(2026, 6, 10, 10, 0, 0, DateTimeKind.Utc), item.StartUtc);
		}

		[Fact]
		public void ATaskPutOnTheServerAppearsInItsTaskFolder()
		{
			// Built by hand instead of through Online because this calendar supports only VTODO;
			// Synchronize picks TaskItems over EventItems from the folder's Task flag.
			RawDav raw = this.profile.Raw("c9");
			raw.Clear();
			raw.MakeCalendar("todo/", "Todo", "VTODO");
			CalDavAccount account = this.profile.CreateAccount("c9");
			CalDavProfile.GoOnline(account, 1);
			Folder todo = Folder.GetFolder(account.AccountFolder.Path + account.AccountFolder.Delimiter + "Todo");
			// With VTODO, Ics writes a DUE line instead of DTSTART and DTEND.
			raw.Put("todo/report.ics", CalDavProfile.Ics("report-1@example.org", "Report", "VTODO"));

			CalDavProfile.Synchronize(todo);

			Assert.Equal("Report", Assert.Single(todo.TaskItems).Summary);
		}

		[Fact]
		public void ALocalEventIsUploadedOnce()
		{
			RawDav raw;
			Folder work;
			this.Online("c3", out raw, out work);
			// The event is parsed from Ics text and added to EventItems, so before the first pass
			// it exists only locally.
			MailClient.iCalendar.Calendar calendar = new MailClient.iCalendar.Calendar(new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(CalDavProfile.Ics("local-1@example.org", "Written here"))));
			work.EventItems.Add(new EventItem(new MailClient.Schedule.Event.EventComposer(calendar, (MailClient.iCalendar.Event)calendar.GetFirstScheduleComponent(), null), null, null));

			// The second pass must neither upload the event again nor fetch it back as a
			// duplicate, which the single server resource and single local event check.
			CalDavProfile.Synchronize(work);
			CalDavProfile.Synchronize(work);

			string body = Assert.Single(raw.Resources("work/"));
			Assert.Contains("SUMMARY:Written here", body);
			Assert.Single(CalDavProfile.Events(work));
		}

		[Fact]
		public void ALocalDeleteIsPushedToTheServer()
		{
			RawDav raw;
			Folder work;
			this.Online("c4", out raw, out work);
			// The event must first arrive locally, so that removing it locally has something to
			// push in the next pass.
			raw.Put("work/gone.ics", CalDavProfile.Ics("gone-1@example.org", "Cancelled"));
			CalDavProfile.Synchronize(work);

			work.EventItems.Remove(Assert.Single(CalDavProfile.Events(work)));
			CalDavProfile.Synchronize(work);

			Assert.Empty(raw.Resources("work/"));
			Assert.Empty(CalDavProfile.Events(work));
		}

		[Fact]
		public void AnEventChangedOnTheServerIsFetchedAgain()
		{
			RawDav raw;
			Folder work;
			this.Online("c5", out raw, out work);
			raw.Put("work/moved.ics", CalDavProfile.Ics("moved-1@example.org", "Before"));
			CalDavProfile.Synchronize(work);

			// The same address is written again with a new summary; the second pass has to replace
			// the local copy, not keep the first version or add a second event.
			raw.Put("work/moved.ics", CalDavProfile.Ics("moved-1@example.org", "After"));
			CalDavProfile.Synchronize(work);

			Assert.Equal("After", Assert.Single(CalDavProfile.Events(work)).Summary);
		}

		[Fact]
		public void OnlyCalendarsBecomeFoldersAndAFolderGoesWithItsCalendar()
		{
			RawDav raw = this.profile.Raw("c6");
			raw.Clear();
			raw.MakeCalendar("work/", "Work", "VEVENT");
			raw.MakeCalendar("todo/", "Todo", "VTODO");
			// A plain collection made with MKCOL is no calendar and must not become a folder, so
			// two calendars give exactly two subfolders.
			raw.Send("MKCOL", "plain/");
			CalDavAccount account = this.profile.CreateAccount("c6");
			CalDavProfile.GoOnline(account, 2);

			Dictionary<string, FolderType> folders = account.AccountFolder.Subfolders.ToDictionary(f => f.Name, f => f.Type);
			Assert.Equal(new[] { "Todo", "Work" }, folders.Keys.OrderBy(n => n).ToArray());
			// The VTODO-only calendar carries the Task flag and becomes the default tasks folder.
			Assert.NotEqual(0, (int)(folders["Todo"] & FolderType.Task));
			Assert.Equal("Todo", account.GetSpecialFolder(SpecialFolderType.DefaultTasks).Name);

			// Back online after the calendar went on the server: its folder goes too.
			account.GoOffline();
			// Deleted while the account is offline, so only the discovery of the next GoOnline can
			// see it gone; WaitFor polls every 200 ms for up to 60 seconds.
			raw.Send("DELETE", "todo/");
			account.GoOnline();
			Assert.True(CalDavProfile.WaitFor(() => account.AccountFolder.Subfolders.Count() == 1, 60000));
		}

		[Fact]
		public void WritesAndDeletesOfAChangedOrMissingResourceAreRefused()
		{
			RawDav raw;
			Folder work;
			CalDavAccount account = this.Online("c7", out raw, out work);
			// This ETag belongs to the first version; the second PUT makes it stale.
			string etag = raw.Put("work/a.ics", CalDavProfile.Ics("a-1@example.org", "One"));
			raw.Put("work/a.ics", CalDavProfile.Ics("a-1@example.org", "Two"));
			Uri uri = new Uri(raw.Url("work/a.ics"));

			// A stale ETag (If-Match) and a new resource at a taken address (If-None-Match *).
			object stale = CalDavProfile.Run(account, "PutCommand", uri, etag, CalDavProfile.Ics("a-1@example.org", "Three"), "text/calendar");
			// Both writes are expected to come back as 412 Precondition Failed, with Success false
			// for the stale one.
			object taken = CalDavProfile.Run(account, "PutCommand", uri, null, CalDavProfile.Ics("a-1@example.org", "Three"), "text/calendar");
			Assert.Equal(HttpStatusCode.PreconditionFailed, CalDavProfile.Get<HttpStatusCode>(stale, "StatusCode"));
			Assert.False(CalDavProfile.Get<bool>(stale, "Success"));
			Assert.Equal(HttpStatusCode.PreconditionFailed, CalDavProfile.Get<HttpStatusCode>(taken, "StatusCode"));
			// A delete carrying the stale ETag is refused as well.
			Assert.False(CalDavProfile.Get<bool>(CalDavProfile.Run(account, "DeleteCommand", uri, etag), "Success"));
			// None of the refused requests may have changed the server: the only resource still
			// holds the second summary.
			Assert.Contains("SUMMARY:Two", Assert.Single(raw.Resources("work/")));

			// A resource already gone counts as deleted.
			Assert.True(CalDavProfile.Get<bool>(CalDavProfile.Run(account, "DeleteCommand", new Uri(raw.Url("work/none.ics")), null), "Success"));
		}

		[Fact]
		public void ACalendarQueryWithATextMatchListsOnlyTheMatchingEvents()
		{
			RawDav raw;
			Folder work;
			CalDavAccount account = this.Online("c8", out raw, out work);
			raw.Put("work/plan.ics", CalDavProfile.Ics("plan-1@example.org", "Planning"));
			raw.Put("work/lunch.ics", CalDavProfile.Ics("lunch-1@example.org", "Lunch"));

			// The filter nests a text match on SUMMARY inside VEVENT inside VCALENDAR; the two
			// queries differ only in the third TextQuery argument.
			QueryCondition summary = new CompQuery(new CompQuery(new PropQuery(new TextQuery("Plan", null, false), "SUMMARY"), "VEVENT"), "VCALENDAR");
			object response = CalDavProfile.Run(account, "CalendarQueryCommand", new Uri(raw.Url("work/")), summary);
			// A single entry means only the event whose summary contains Plan was listed.
			Assert.Single(CalDavProfile.Get<Dictionary<string, string>>(response, "Items"));

			// A negated match lists the other event.
			QueryCondition other = new CompQuery(new CompQuery(new PropQuery(new TextQuery("Plan", null, true), "SUMMARY"), "VEVENT"), "VCALENDAR");
			response = CalDavProfile.Run(account, "CalendarQueryCommand", new Uri(raw.Url("work/")), other);
			// With the negated match the single entry's value names lunch.ics, the event whose
			// summary lacks Plan.
			Assert.Contains("lunch.ics", Assert.Single(CalDavProfile.Get<Dictionary<string, string>>(response, "Items")).Value);
		}
	}
}
