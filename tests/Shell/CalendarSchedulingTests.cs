/*
 * Drives the running program, shared through the ProgramHost fixture, against a CalDAV server
 * reached through CalDavProfile and against the mail test servers. calendarOf resets a user's
 * server calendar and adds it as an account, so each test that uses it starts from an empty work/
 * calendar. Where the program uploads or sends in the background, the tests poll with WaitFor.
 * Dispose closes dialogs after every test so that one left open does not block the next.
 */
using System;
using System.IO;
using System.Linq;
using MailClient.Schedule.Attendee;
using MailClient.Tests.Accounts;
using MailClient.Tests.CalDav;
using Xunit;

namespace MailClient.Tests.Shell
{
	/// <summary>
	/// The calendar of the program started through Program.Main (ProgramHost): CalDAV accounts
	/// (radicale, tests/CalDav), invitations sent and answered (tests/Accounts' servers), the
	/// event window's questions.
	/// </summary>
	[Collection("Program")]
	public class CalendarSchedulingTests : IClassFixture<ProgramHost>, IClassFixture<CalDavProfile>, IDisposable
	{
		/// <summary>
		/// Every event in these tests is placed relative to this fixed day.
		/// </summary>
		private static readonly DateTime day = new DateTime(2026, 6, 10);
		private readonly ProgramHost host;
		private readonly CalDavProfile calDav;

		/// <summary>
		/// xUnit passes the same fixture instances to every test of the class, so the program keeps
		/// the accounts that earlier tests added.
		/// </summary>
		public CalendarSchedulingTests(ProgramHost host, CalDavProfile calDav)
		{
			this.host = host;
			this.calDav = calDav;
		}

		/// <summary>
		/// A dialog that a failed test left open does not fail the tests after it.
		/// </summary>
		public void Dispose()
		{
			host.Program.CloseDialogs();
		}

		/// <summary>
		/// Each caller names its own user, so one test's server data and accounts do not meet
		/// another's.
		/// </summary>
		private string calendarOf(string user, out RawDav raw)
		{
			raw = calDav.Raw(user);
			// Clearing first removes what an earlier run left on the server.
			raw.Clear();
			raw.MakeCalendar("work/", "Work", "VEVENT");
			return host.Program.AddCalDavAccount(user, calDav.Password);
		}

		[Fact]
		public void SendAndReceiveBringsAServerEventAndASavedEventIsUploadedOnce()
		{
			RawDav raw;
			string calendar = calendarOf("c21", out raw);

			host.Program.SaveNewEvent(calendar, "Written here", day.AddHours(9), false);
			raw.Put("work/planning.ics", CalDavProfile.Ics("planning-21@example.org", "Planning"));
			host.Program.SendAndReceive();

			// The summaries are sorted so the test does not depend on the order in which they are
			// stored.
			Assert.Equal(new[] { "Planning", "Written here" }, host.Program.StoredSummaries(calendar, 2).OrderBy(s => s));
			// Exactly one resource on the server holds the locally saved event, so syncing did not
			// upload it a second time.
			Assert.Single(raw.Resources("work/"), body => body.Contains("SUMMARY:Written here"));
		}

		[Fact]
		public void AnUploadedEventsUtcTimesCarryNoTzid()
		{
			RawDav raw;
			string calendar = calendarOf("c22", out raw);

			host.Program.SaveNewEvent(calendar, "Zone", day.AddHours(9), false);

			string body = null;
			// Polls for up to 60000 milliseconds until the upload shows up; the lambda keeps the
			// body it found.
			Assert.True(CalDavProfile.WaitFor(() => (body = raw.Resources("work/").FirstOrDefault()) != null, 60000));
			Assert.Contains("SUMMARY:Zone", body);
			Assert.DoesNotContain("TZID=UTC", body);
		}

		[Fact]
		public void AnInvitationIsSentAndTheAttendeesReplySetsItsStatus()
		{
			string password = TestServers.Start();
			TestServers.EmptyMaildir("v1");
			host.Program.AddAccount("v1", password, TestServers.Pop3Port, TestServers.SmtpPort);
			string calendar = host.Program.LocalCalendar();
			host.Program.SetSchedulingCalendar("v1@mail.test", calendar);
			// A GUID in the subject keeps mails that earlier runs left in the SMTP folder from
			// matching.
			string subject = "Review " + Guid.NewGuid().ToString("N");

			host.Program.SaveNewEvent(calendar, subject, day.AddHours(14), false, "Anna <anna@example.org>");

			string request = null;
			Assert.True(CalDavProfile.WaitFor(() => (request = Directory.GetFiles(Path.Combine(TestServers.State, "smtp"), "*.eml")
				.Select(File.ReadAllText).FirstOrDefault(mail => mail.Contains("SUMMARY:" + subject))) != null, 60000));
			Assert.Contains("METHOD:REQUEST", request);
			Assert.Contains("MAILTO:anna@example.org", request);
			string uid = request.Split('\n').Single(line => line.StartsWith("UID:")).Substring(4).Trim();
			// The reply repeats the request's SEQUENCE, taken as 0 when the request has none, so
			// it refers to the same revision.
			string sequence = request.Split('\n').Select(line => line.Trim()).FirstOrDefault(line => line.StartsWith("SEQUENCE:")) ?? "SEQUENCE:0";

			// The reply is delivered straight into v1's mailbox, as if the attendee had accepted.
			TestServers.Deliver("v1", "reply-" + uid, "From: Anna <anna@example.org>\r\nTo: v1@mail.test\r\nSubject: Accepted: " + subject +
				"\r\nMessage-ID: <reply-" + uid + ">\r\nMIME-Version: 1.0\r\nContent-Type: text/calendar; method=REPLY; charset=utf-8\r\n\r\n" +
				"BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//tests//EN\r\nMETHOD:REPLY\r\nBEGIN:VEVENT\r\nUID:" + uid + "\r\n" + sequence + "\r\n" +
				"DTSTAMP:20260601T000000Z\r\nORGANIZER:mailto:v1@mail.test\r\nATTENDEE;PARTSTAT=ACCEPTED:mailto:anna@example.org\r\n" +
				"END:VEVENT\r\nEND:VCALENDAR\r\n");
			host.Program.SendAndReceive();

			Assert.Equal(StandardAttendeePartStatus.Accepted, host.Program.AttendeeStatus(calendar, day, subject, "anna@example.org", StandardAttendeePartStatus.Accepted));
		}

		[Fact]
		public void OpeningAnOccurrenceAsksWithItsFullTexts()
		{
			string calendar = host.Program.LocalCalendar();
			// The last argument makes the event recurring, so the next day holds an occurrence,
			// and opening it asks which to open.
			host.Program.SaveNewEvent(calendar, "Standup", day.AddHours(8), true);

			string[] texts = host.Program.OpenOccurrence(calendar, day.AddDays(1), "Standup");

			Assert.Contains("Opening recurring item \"Standup\"", texts);
			Assert.Contains("Open this occurrence", texts);
			Assert.Contains("Open the series", texts);
		}
	}
}
