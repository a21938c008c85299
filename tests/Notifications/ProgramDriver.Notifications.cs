using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Event;
using MailClient.UI.Controls;
using MailClient.UI.Forms;

namespace MailClient.Tests.Shell
{
	/// <summary>
	/// What a user does and sees of the notifications and balloons of the running program.
	/// </summary>
	public partial class ProgramDriver
	{
		private static Folder calendar
		{
			get { return MailClient.Program.AccountManager.DefaultLocalAccount.GetSpecialFolder(SpecialFolderType.DefaultCalendar); }
		}

		/// <summary>
		/// Clicks the tool strip's Send and receive.
		/// </summary>
		public void SendAndReceive()
		{
			onUi(() =>
			{
				((ToolStrip)form.Controls.Find("toolStrip", true)[0]).Items.Cast<ToolStripItem>().First(item => item.Text == "Send and receive").PerformClick();
				return 0;
			});
		}

		/// <summary>
		/// The texts of the notification window that shows the text, once one does.
		/// </summary>
		public string[] NotificationShowing(string text)
		{
			return WaitFor(() => onUi(() =>
			{
				Form window = notificationWindow(text);
				return window == null ? null : window.Controls.Cast<Control>().Select(control => control.Text).ToArray();
			}));
		}

		/// <summary>
		/// Clicks the button of the notification window that shows the text.
		/// </summary>
		public void ClickNotificationButton(string text, string button)
		{
			onUi(() =>
			{
				((Button)notificationWindow(text).Controls.Cast<Control>().First(control => control is Button && control.Text == button)).PerformClick();
				return 0;
			});
		}

		private static Form notificationWindow(string text)
		{
			return Application.OpenForms.Cast<Form>().FirstOrDefault(window => window.Visible && window.Controls.Cast<Control>().Any(control => control is Label && control.Text == text));
		}

		/// <summary>
		/// Stores an event of an hour in the local calendar, with a reminder the advance before
		/// its start.
		/// </summary>
		public void StoreEvent(string summary, DateTime start, TimeSpan reminderAdvance)
		{
			EventItem item = new EventItem();
			item.Summary = summary;
			item.SetStartAndEndLocal(start, start.AddHours(1));
			item.ReminderAdvance = reminderAdvance;
			calendar.EventItems.Add(item);
		}

		/// <summary>
		/// The next reminder (local time) of the stored event, read again from the store.
		/// </summary>
		public DateTime NextReminderOf(string summary)
		{
			return calendar.EventItems.Single(item => item.Summary == summary).NextReminderLocal;
		}

		/// <summary>
		/// Shows the local calendar's week of the event, rests the pointer on the event and
		/// returns the summary of the event whose balloon then shows.
		/// </summary>
		public string RestOnEvent(string summary)
		{
			controlCalendar view = onUi(() =>
			{
				form.SelectedFolder = calendar;
				controlCalendar shown = form.Controls.Find("calendarPanel", true)[0].Controls.OfType<controlCalendar>().Single();
				EventItem item = calendar.EventItems.Single(stored => stored.Summary == summary);
				shown.SelectedDate = item.StartLocal;
				shown.ActualViewType = controlCalendar.ViewType.Week;
				shown.Refresh();
				return shown;
			});
			onUi(() =>
			{
				for (int y = 0; y < view.ClientSize.Height; y += 3)
				{
					for (int x = 0; x < view.ClientSize.Width; x += 5)
					{
						EventItem item = view.WeekView.GetEventAtLocation(new Point(x, y));
						if (item != null && item.Summary == summary)
						{
							Cursor.Position = view.PointToScreen(new Point(x + 5, y + 3));
							return 0;
						}
					}
				}
				throw new InvalidOperationException(summary + " is not shown");
			});
			return WaitFor(() => onUi(() =>
			{
				FormBalloonEventDetail balloon = Application.OpenForms.OfType<FormBalloonEventDetail>().FirstOrDefault(shown => shown.Visible);
				return balloon == null ? null : ((EventItem)balloon.Value).Summary;
			}));
		}
	}
}
