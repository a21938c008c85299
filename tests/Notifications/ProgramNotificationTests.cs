using System;
using System.IO;
using MailClient.Tests.Accounts;
using MailClient.Tests.Shell;
using Xunit;

namespace MailClient.Tests.Notifications
{
	/// <summary>
	/// Notifications and balloons in the program started through Program.Main (ProgramHost).
	/// </summary>
	[Collection("Program")]
	public class ProgramNotificationTests : IClassFixture<ProgramHost>, IDisposable
	{
		private readonly ProgramHost host;

		public ProgramNotificationTests(ProgramHost host)
		{
			this.host = host;
		}

		/// <summary>
		/// A dialog that a failed test left open does not fail the tests after it.
		/// </summary>
		public void Dispose()
		{
			host.Program.CloseDialogs();
		}

		[Fact]
		public void NewPop3MailShowsAMailNotification()
		{
			string password = TestServers.Start();
			TestServers.EmptyMaildir("n1");
			string subject = "Arrived " + Guid.NewGuid().ToString("N");
			TestServers.Deliver("n1", "notify.eml", "From: Carol <carol@example.org>\r\nTo: n1@mail.test\r\nSubject: " + subject + "\r\n\r\nHello.\r\n");
			host.Program.AddAccount("n1", password, TestServers.Pop3Port, TestServers.SmtpPort);

			host.Program.SendAndReceive();

			Assert.Contains("Carol", host.Program.NotificationShowing(subject));
		}

		[Fact]
		public void ADueReminderShowsANotificationWhoseSnoozePutsItOff()
		{
			// Starting in a minute with a reminder five minutes ahead: due at once, also when saved
			// after the reminders were checked.
			host.Program.StoreEvent("Budget meeting", DateTime.Now.AddMinutes(1), TimeSpan.FromMinutes(5));
			Assert.Contains("Snooze", host.Program.NotificationShowing("Budget meeting"));
			host.Program.StoreEvent("Board meeting", DateTime.Now.AddMinutes(1), TimeSpan.FromMinutes(5));
			Assert.Contains("Snooze", host.Program.NotificationShowing("Board meeting"));

			host.Program.ClickNotificationButton("Budget meeting", "Snooze");

			Assert.InRange(host.Program.NextReminderOf("Budget meeting"), DateTime.Now.AddMinutes(4), DateTime.Now.AddMinutes(6));
		}

		[Fact]
		public void RestingThePointerOnAnEventShowsItsBalloon()
		{
			host.Program.StoreEvent("Dentist", DateTime.Today.AddHours(10), TimeSpan.FromTicks(-1));

			Assert.Equal("Dentist", host.Program.RestOnEvent("Dentist"));
		}
	}
}
