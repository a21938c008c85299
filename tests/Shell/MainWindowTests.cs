using System;
using System.Linq;
using System.Windows.Forms;
using MailClient.Storage.Application;
using Xunit;

namespace MailClient.Tests.Shell
{
	/// <summary>
	/// What a user does in the main window under Mono: its shortcuts, renaming a folder in the
	/// tree, flagging and dragging messages, reading one; the program started through
	/// Program.Main on a temporary profile (ProgramHost), once for the class.
	/// </summary>
	[Collection("Program")]
	public class MainWindowTests : IClassFixture<ProgramHost>, IDisposable
	{
		private readonly ProgramHost host;

		public MainWindowTests(ProgramHost host)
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

		private void put(string subject)
		{
			host.Program.PutInInbox("From: Anna <anna@example.org>\r\nTo: me@example.net\r\nSubject: " + subject + "\r\n" +
				"Date: Tue, 1 Apr 2025 10:00:00 +0200\r\n\r\nText of " + subject + ".\r\n");
		}

		[Fact]
		public void TheMenusShortcutKeysWork()
		{
			Assert.Equal(SpecialFolderType.DefaultCalendar, host.Program.PressKeys(Keys.Control | Keys.D2));
			Assert.Equal(SpecialFolderType.Inbox, host.Program.PressKeys(Keys.Control | Keys.D1));
		}

		[Fact]
		public void AFolderIsRenamedInPlaceInTheTree()
		{
			string[] names = host.Program.RenameInTree("Drafts 2024", "Old drafts");

			Assert.Contains("Old drafts", names);
			Assert.DoesNotContain("Drafts 2024", names);
		}

		[Fact]
		public void AClickOnTheFlagColumnFlagsTheMessage()
		{
			put("Flag me");

			Assert.True(host.Program.ClickFlag("Flag me"));
		}

		[Fact]
		public void SelectedMessagesDraggedOntoAFolderMoveThere()
		{
			put("Drag one");
			put("Drag two");
			put("Stays");

			string[] moved = host.Program.DragToNewFolder("Dragged", "Drag one", "Drag two");

			Assert.Equal(new[] { "Drag one", "Drag two" }, moved.OrderBy(subject => subject));
			Assert.DoesNotContain("Drag one", host.Program.ShowInbox());
		}

		[Fact]
		public void AShownMessageIsMarkedReadAndItsPaneOffersItsSource()
		{
			put("Read me");

			Assert.True(host.Program.ShowUntilRead("Read me"));
			Assert.Contains("Subject: Read me", host.Program.ViewSourceFromPane());
		}
	}
}
