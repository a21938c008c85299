using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MailClient.Accounts;
using MailClient.CalDav;
using MailClient.Schedule.Attendee;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Event;
using MailClient.Tests.CalDav;
using MailClient.Tests.Dialogs;
using MailClient.UI.Forms;

namespace MailClient.Tests.Shell
{
	/// <summary>
	/// What a user does with the calendar of the running program: CalDAV accounts, the event
	/// window, Send and receive.
	/// </summary>
	public partial class ProgramDriver
	{
		/// <summary>
		/// Adds the CalDAV account of the server user with its own logon, bound to the local
		/// account, as the accounts window does; returns the path of its calendar "Work" once
		/// the account has read it.
		/// </summary>
		public string AddCalDavAccount(string user, string password)
		{
			AccountConfiguration configuration = new MailClient.CalDav.Db.CalDavAccountConfiguration("CalDAV " + user, user, password, true, true,
				CalDavProfile.Host(user), CredentialsModelTypes.UseAccountDefaults, new NotificationSettingCollection());
			CalDavAccount account = (CalDavAccount)configuration.Account;
			MailClient.Program.AccountManager.Add(account);
			MailClient.Program.AccountManager.DefaultLocalAccount.MailConfiguration.AddAccount(account);
			return WaitFor(() => account.AccountFolder.Subfolders.Select(folder => folder.Path).FirstOrDefault());
		}

		/// <summary>
		/// The path of the local account's calendar.
		/// </summary>
		public string LocalCalendar()
		{
			return MailClient.Program.AccountManager.DefaultLocalAccount.GetSpecialFolder(SpecialFolderType.DefaultCalendar).Path;
		}

		/// <summary>
		/// Writes a new event in the event window of the folder, an hour from the start, with the
		/// attendees on its attendees page, repeating daily when asked, and saves it; the
		/// question whether to send the invitation is answered with Yes.
		/// </summary>
		public void SaveNewEvent(string folderPath, string subject, DateTime start, bool daily, params string[] attendees)
		{
			onUi(() =>
			{
				formEvent form = formEvent.ShowEventForm(Folder.GetFolder(folderPath), start, false);
				form.Controls.Find("textSubject", true)[0].Text = subject;
				((ComboBox)form.Controls.Find("comboRepeat", true)[0]).SelectedIndex = daily ? 1 : 0;
				DataGridView grid = (DataGridView)form.Controls.Find("dataGrid", true)[0];
				foreach (string attendee in attendees)
					grid.Rows.Add(attendee, String.Empty);
				if (attendees.Length > 0)
					DialogSupport.AnswerMessageBox(DialogResult.Yes);
				((Button)form.Controls.Find("buttonSave", true)[0]).PerformClick();
				return 0;
			});
		}

		/// <summary>
		/// Sets the calendar that the scheduling messages of the mail account of the address are
		/// filed in, as the user picks it when the program first asks.
		/// </summary>
		public void SetSchedulingCalendar(string address, string folderPath)
		{
			foreach (IAccount account in MailClient.Program.AccountManager.LocalAccounts)
			{
				MailAccount mailAccount = account as MailAccount;
				if (mailAccount != null && mailAccount.MailConfiguration.Address == address)
					mailAccount.MailConfiguration.DefaultSchedulingFolder = Folder.GetFolder(folderPath);
			}
		}

		/// <summary>
		/// The events of the folder on the day.
		/// </summary>
		public List<EventItem> Events(string folderPath, DateTime day)
		{
			EventItemCollection items = Folder.GetFolder(folderPath).EventItems;
			items.Boundaries = new[] { new MailClient.Schedule.Recurrence.TimeInterval(day.Date.ToUniversalTime(), day.Date.AddDays(1).ToUniversalTime()) };
			return items.ToList();
		}

		/// <summary>
		/// The summaries of the events the folder holds, once there are as many as asked; read
		/// from the store (reading the folder's items would synchronize it).
		/// </summary>
		public string[] StoredSummaries(string folderPath, int count)
		{
			string folder = Folder.GetFolder(folderPath).dataObject.Oid.ToString();
			return WaitFor(() =>
			{
				string[] summaries = MailClient.Storage.Data.RepositoryFactory.EventRepository.Find(new MailClient.Storage.Query.QueryDefinition(
					new MailClient.Storage.Query.FieldQuery("folder", folder))).Select(item => item.Summary).ToArray();
				return summaries.Length >= count ? summaries : null;
			});
		}

		/// <summary>
		/// The participation status of the attendee of the event, once it is the one asked.
		/// </summary>
		public StandardAttendeePartStatus AttendeeStatus(string folderPath, DateTime day, string summary, string address, StandardAttendeePartStatus expected)
		{
			StandardAttendeePartStatus status = StandardAttendeePartStatus.None;
			try
			{
				WaitFor(() =>
				{
					IAttendee attendee = Events(folderPath, day).Single(item => item.Summary == summary).Attendees.Single(a => a.AttendeeAddress == address);
					status = attendee.PartStatus.PartStatus;
					return status == expected ? "" : null;
				});
			}
			catch (TimeoutException)
			{
			}
			return status;
		}

		/// <summary>
		/// Opens an occurrence of the recurring event as the calendar does and returns the texts
		/// of the question asked, each marked "(cut)" when it does not fit its place; the question
		/// is cancelled.
		/// </summary>
		public string[] OpenOccurrence(string folderPath, DateTime day, string summary)
		{
			EventItem occurrence = Events(folderPath, day).Single(item => item.Summary == summary);
			form.BeginInvoke(new MethodInvoker(() => formEvent.ShowEventForm(occurrence)));
			return WaitFor(() => onUi(() =>
			{
				foreach (Form open in Application.OpenForms)
				{
					List<Control> texts = open.Controls.Cast<Control>().Where(control => (control is Label || control is Button) && control.Text.Length > 0).ToList();
					if (!texts.Any(control => control.Text == MailClient.Resources.UI_base.OpenTheSeries))
						continue;
					string[] shown = texts.Select(control => control.Text + (TextRenderer.MeasureText(control.Text, control.Font).Width > control.Width ? " (cut)" : "")).ToArray();
					open.Close();
					return shown;
				}
				return null;
			}));
		}
	}
}
