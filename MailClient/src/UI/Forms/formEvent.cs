using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MailClient.Accounts;
using MailClient.Mail;
using MailClient.Schedule;
using MailClient.Schedule.Attendee;
using MailClient.Schedule.Event;
using MailClient.Schedule.Recurrence;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Event;
using TimeZoneInfo = MailClient.TimeZone.TimeZoneInfo;

namespace MailClient.UI.Forms
{
	/// <summary>
	/// The window of an event: subject, location, start and end (or whole days), a reminder, a
	/// simple repetition (every day, week, month or year, until a date) and a description; on its
	/// attendees page the people invited, and the user's response when invited. Save stores a new
	/// event in its folder, or writes the changes of an existing one in one update; the
	/// invitations, updates and replies that calls for are sent as the event's scheduling has it.
	/// Times are shown and entered in the local time zone.
	/// </summary>
	public class formEvent : Form
	{
		/// <summary>
		/// The reminder advances offered, in minutes.
		/// </summary>
		internal static readonly int[] ReminderMinutes = { 0, 5, 10, 15, 30, 60, 120, 240, 1440, 2880, 10080 };

		/// <summary>
		/// The repetitions offered, in the order of the list.
		/// </summary>
		private static readonly RecurrenceFrequency[] frequencies =
			{ RecurrenceFrequency.NoRecurrence, RecurrenceFrequency.Daily, RecurrenceFrequency.Weekly, RecurrenceFrequency.Monthly, RecurrenceFrequency.Yearly };
		private static readonly string[] frequencyNames = { "Does not repeat", "Every day", "Every week", "Every month", "Every year" };

		private readonly Folder folder;
		private readonly EventItem item;
		/// <summary>
		/// The user's own attendee when the event is an invitation to the user, else null.
		/// </summary>
		private readonly IAttendee myAttendee;

		private Label labelSubject;
		private TextBox textSubject;
		private Label labelLocation;
		private TextBox textLocation;
		private Label labelStart;
		private DateTimePicker dateStart;
		private DateTimePicker timeStart;
		private Label labelEnd;
		private DateTimePicker dateEnd;
		private DateTimePicker timeEnd;
		private CheckBox checkAllDay;
		private CheckBox checkReminder;
		private ComboBox comboReminder;
		private Label labelRepeat;
		private ComboBox comboRepeat;
		private CheckBox checkUntil;
		private DateTimePicker dateUntil;
		private TextBox textDescription;
		private Button buttonSave;
		private Button buttonCancel;
		private TabControl tabs;
		private TabPage pageEvent;
		private TabPage pageAttendees;
		private Controls.controlFreebusy.controlFreebusy freebusy;
		private Label labelResponse;
		private Controls.ComboBoxParticipationStatus comboResponse;

		/// <summary>
		/// A new event in the folder, starting at start (an hour long, or the day when allDay).
		/// </summary>
		private formEvent(Folder folder, DateTime start, bool allDay)
		{
			InitializeComponent();

			this.folder = folder;
			this.Text = "New event";
			if (allDay)
				showTimes(start.Date, start.Date.AddDays(1), true);
			else
				showTimes(start, start.AddHours(1), false);
			checkReminder.Checked = true;
			selectReminder(15);
			comboRepeat.SelectedIndex = 0;
			dateUntil.Value = start.Date.AddMonths(1);
			labelResponse.Visible = comboResponse.Visible = false;
			refreshEnabled();
		}

		/// <summary>
		/// An existing event (a single one, a series, or one occurrence of a series).
		/// </summary>
		private formEvent(EventItem item)
		{
			InitializeComponent();

			this.item = item;
			this.Text = item.Summary;
			textSubject.Text = item.Summary;
			textLocation.Text = item.Location;
			textDescription.Text = item.Description;

			if (item.Type == RecurringItemType.Recurring)
			{
				DateTime start = item.StartTimeZone.ConvertTimeToLocalTimeZone(item.Recurrence.RecurrenceStart);
				showTimes(start, start + item.Recurrence.RecurrenceDuration, item.IsAllDay);
				comboRepeat.SelectedIndex = Math.Max(0, Array.IndexOf(frequencies, item.Recurrence.Frequency));
				checkUntil.Checked = item.Recurrence.Until != DateTime.MinValue && item.Recurrence.Until != DateTime.MaxValue;
				dateUntil.Value = checkUntil.Checked ? item.Recurrence.Until.Date : start.Date.AddMonths(1);
			}
			else
			{
				showTimes(item.StartLocal, item.EndLocal, item.IsAllDay);
				comboRepeat.SelectedIndex = 0;
				dateUntil.Value = dateStart.Value.AddMonths(1);
				// An occurrence follows the rule of its series; only the series repeats.
				comboRepeat.Enabled = item.Type == RecurringItemType.Single;
			}

			checkReminder.Checked = item.ReminderAdvance.Ticks >= 0;
			selectReminder(checkReminder.Checked ? (int)item.ReminderAdvance.TotalMinutes : 15);

			freebusy.SetAttendees(item.Attendees);
			MailAccount account;
			if (item.GetScheduleUserRole(out account, out myAttendee) == ScheduleUserRole.Attendee)
				comboResponse.Status = myAttendee.PartStatus.PartStatus;
			else
			{
				myAttendee = null;
				labelResponse.Visible = comboResponse.Visible = false;
			}
			refreshEnabled();
		}

		/// <summary>
		/// Opens the window of a new event in the folder.
		/// </summary>
		public static formEvent ShowEventForm(Folder folder, DateTime start, bool allDay)
		{
			formEvent form = new formEvent(folder, start, allDay);
			form.Show();
			return form;
		}

		/// <summary>
		/// Opens the window of an event. For an occurrence of a series the user chooses between
		/// the occurrence and the whole series; null is returned when that choice is cancelled.
		/// </summary>
		public static formEvent ShowEventForm(EventItem item)
		{
			if (item.Type == RecurringItemType.Occurrence || item.Type == RecurringItemType.Overriden)
			{
				switch (AskOccurrenceOrSeries(item))
				{
					case 100:
						break;
					case 101:
						item = (EventItem)item.ParentItem;
						break;
					default:
						return null;
				}
			}

			formEvent form = new formEvent(item);
			form.Show();
			return form;
		}

		/// <summary>
		/// Asks whether to open one occurrence (100) or the whole series (101) of a recurring item;
		/// anything else means cancel.
		/// </summary>
		internal static int AskOccurrenceOrSeries(IScheduleObject item)
		{
			TaskDialog.TaskDialog dialog = new TaskDialog.TaskDialog();
			dialog.WindowTitle = Application.ProductName;
			dialog.MainInstruction = String.Format(Resources.UI_base.OpeningRecurring0, item.Summary);
			dialog.MainIcon = MessageBoxIcon.Question;
			dialog.Buttons = new TaskDialog.TaskDialogButton[]
			{
				new TaskDialog.TaskDialogButton(100, Resources.UI_base.OpenThisOccurence),
				new TaskDialog.TaskDialogButton(101, Resources.UI_base.OpenTheSeries)
			};
			dialog.CommonButtons = TaskDialog.TaskDialogCommonButtons.Cancel;
			return dialog.Show(Form.ActiveForm);
		}

		private void showTimes(DateTime start, DateTime end, bool allDay)
		{
			checkAllDay.Checked = allDay;
			dateStart.Value = start.Date;
			timeStart.Value = DateTime.Today + start.TimeOfDay;
			// A whole-day event ends at midnight after its last day, which is the day shown.
			DateTime shownEnd = allDay && end > start ? end.AddDays(-1) : end;
			dateEnd.Value = shownEnd.Date;
			timeEnd.Value = DateTime.Today + shownEnd.TimeOfDay;
		}

		private void selectReminder(int minutes)
		{
			int index = Array.IndexOf(ReminderMinutes, minutes);
			if (index < 0)
			{
				comboReminder.Items.Add(new ReminderChoice(minutes));
				index = comboReminder.Items.Count - 1;
			}
			comboReminder.SelectedIndex = index;
		}

		private void refreshEnabled()
		{
			timeStart.Visible = timeEnd.Visible = !checkAllDay.Checked;
			comboReminder.Enabled = checkReminder.Checked;
			bool repeats = comboRepeat.SelectedIndex > 0;
			checkUntil.Enabled = repeats;
			dateUntil.Enabled = repeats && checkUntil.Checked;
		}

		/// <summary>
		/// Start and end as entered, in local time; a whole-day event runs from midnight of its
		/// first day to midnight after its last.
		/// </summary>
		private void getTimes(out DateTime start, out DateTime end)
		{
			if (checkAllDay.Checked)
			{
				start = dateStart.Value.Date;
				end = dateEnd.Value.Date.AddDays(1);
			}
			else
			{
				start = dateStart.Value.Date + timeStart.Value.TimeOfDay;
				end = dateEnd.Value.Date + timeEnd.Value.TimeOfDay;
			}
		}

		private void buttonSave_Click(object sender, EventArgs e)
		{
			DateTime start, end;
			getTimes(out start, out end);
			if (end <= start)
			{
				MessageBox.Show(this, "The event must end after it starts.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			if (freebusy.Attendees.Count > 0 && String.IsNullOrEmpty(item == null ? null : item.OrganizerAddress) && organizerAddress() == null)
			{
				MessageBox.Show(this, "No account with an address can send the invitations.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			try
			{
				if (item == null)
				{
					EventItem newItem = createEvent(start, end);
					apply(newItem, start, end);
					// Reading an event's calendar the first time gives it its UID. An event with
					// attendees gets it before it is stored: later, the upload to a CalDAV calendar
					// and the invitation could each make one.
					bool invites = newItem.Attendees.Count > 0;
					if (invites)
						GC.KeepAlive(newItem.Calendar);
					folder.EventItems.Add(newItem);
					// The organizer of an event with attendees invites them.
					if (invites)
						newItem.PerformInitialScheduling();
				}
				else
				{
					item.BeginUpdate();
					try
					{
						apply(item, start, end);
						applyAttendees(item);
					}
					finally
					{
						item.EndUpdate();
					}
				}
			}
			catch (MailExceptions.OperationException ex)
			{
				MessageBox.Show(this, ex.Message, Resources.UI.Forms.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			this.DialogResult = DialogResult.OK;
			Close();
		}

		private EventItem createEvent(DateTime start, DateTime end)
		{
			TimeZoneInfo zone = TimeZoneInfo.Local;
			List<IAttendee> attendees = new List<IAttendee>();
			foreach (MailAddress address in freebusy.Attendees)
				attendees.Add(newAttendee(address));
			MailAddress organizer = attendees.Count > 0 ? organizerAddress() : null;
			EventComposer composer = new EventComposer(null, null, DateTime.UtcNow,
				start, zone.ConvertTimeToUtc(start), zone, end, zone.ConvertTimeToUtc(end), zone,
				textSubject.Text, textDescription.Text, textLocation.Text, null, null,
				attendees, organizer == null ? String.Empty : organizer.Name, organizer == null ? String.Empty : organizer.Address,
				new ScheduleClass(StandardScheduleClass.Public),
				ScheduleTransparency.Opaque, reminderAdvance(), default(DateTime), DateTime.MinValue, DateTime.MinValue,
				zone, null);
			return new EventItem(composer);
		}

		/// <summary>
		/// The address of the account that sends the invitations: the mail account of the
		/// event's folder, else the first that can send (as a new message's account is chosen);
		/// null when no account with an address can send.
		/// </summary>
		private MailAddress organizerAddress()
		{
			Folder target = item == null ? folder : item.Folder;
			List<MailAccount> accounts = new List<MailAccount>();
			if (target.Account != null)
				accounts.Add(Utils.Accounts.GetBindingMailAccount(target.Account));
			foreach (IAccount candidate in Program.AccountManager.LocalAccounts)
				accounts.Add(candidate as MailAccount);
			foreach (MailAccount account in accounts)
			{
				if (account != null && account.CanSend && !String.IsNullOrEmpty(account.MailConfiguration.Address))
					return account.MailConfiguration.EmailAddress;
			}
			return null;
		}

		/// <summary>
		/// A new attendee of the address, asked to respond.
		/// </summary>
		private static IAttendee newAttendee(MailAddress address)
		{
			return new AttendeeComposer(null, address.Name, address.Address, new AttendeeType(StandardAttendeeType.Individual),
				new AttendeeRole(StandardAttendeeRole.RequiredParticipant), new AttendeePartStatus(StandardAttendeePartStatus.NeedsAction),
				true, null, null, null, 0, DateTime.MinValue);
		}

		/// <summary>
		/// Writes the attendees page to an existing event: an address new in the list becomes an
		/// attendee, an attendee gone from it is removed; an event that gets its first attendees
		/// gets an organizer. The user's changed response is the user's attendee's status.
		/// </summary>
		private void applyAttendees(EventItem target)
		{
			MailAddressCollection addresses = freebusy.Attendees;
			MailAddress organizer;
			if (addresses.Count > 0 && String.IsNullOrEmpty(target.OrganizerAddress) && (organizer = organizerAddress()) != null)
			{
				target.OrganizerDisplayName = organizer.Name;
				target.OrganizerAddress = organizer.Address;
			}
			foreach (IAttendee attendee in target.Attendees.ToList())
			{
				if (!addresses.Any(address => String.Equals(address.Address, attendee.AttendeeAddress, StringComparison.OrdinalIgnoreCase)))
					target.Attendees.Remove(attendee);
			}
			foreach (MailAddress address in addresses)
			{
				if (!target.Attendees.Any(attendee => String.Equals(address.Address, attendee.AttendeeAddress, StringComparison.OrdinalIgnoreCase)))
					target.Attendees.Add(newAttendee(address));
			}
			if (myAttendee != null && myAttendee.PartStatus.PartStatus != comboResponse.Status)
				myAttendee.PartStatus = new AttendeePartStatus(comboResponse.Status);
		}

		private TimeSpan reminderAdvance()
		{
			// -1 tick is the "no reminder" value of the schedule items.
			if (!checkReminder.Checked)
				return new TimeSpan(-1);
			ReminderChoice choice = comboReminder.SelectedItem as ReminderChoice;
			return TimeSpan.FromMinutes(choice == null ? 0 : choice.Minutes);
		}

		/// <summary>
		/// Writes the fields to the event. A series keeps its start and length in its rule, in
		/// the event's own time zone; a single event or an occurrence has its own start and end.
		/// </summary>
		private void apply(EventItem target, DateTime start, DateTime end)
		{
			target.Summary = textSubject.Text;
			target.Location = textLocation.Text;
			target.Description = textDescription.Text;
			target.ReminderAdvance = reminderAdvance();

			RecurrenceFrequency frequency = frequencies[Math.Max(0, comboRepeat.SelectedIndex)];
			if (target.Type == RecurringItemType.Recurring && frequency == RecurrenceFrequency.NoRecurrence)
				target.Recurrence.Frequency = RecurrenceFrequency.NoRecurrence;

			if (target.Type != RecurringItemType.Recurring)
				target.SetStartAndEndLocal(start, end);

			if (frequency != RecurrenceFrequency.NoRecurrence)
			{
				target.Recurrence.RecurrenceStart = TimeZoneInfo.Local.ConvertTimeToTimeZone(start, target.StartTimeZone);
				target.Recurrence.RecurrenceDuration = end - start;
				if (target.Recurrence.Interval < 1)
					target.Recurrence.Interval = 1;
				target.Recurrence.Until = checkUntil.Checked ? dateUntil.Value.Date.AddDays(1).AddSeconds(-1) : DateTime.MinValue;
				target.Recurrence.Frequency = frequency;
			}
		}

		private void checkAllDay_CheckedChanged(object sender, EventArgs e)
		{
			refreshEnabled();
		}

		/// <summary>
		/// One reminder advance of the list.
		/// </summary>
		internal class ReminderChoice
		{
			public readonly int Minutes;

			public ReminderChoice(int minutes)
			{
				Minutes = minutes;
			}

			public override string ToString()
			{
				if (Minutes == 0)
					return "At the start";
				if (Minutes % 1440 == 0)
					return (Minutes / 1440) + (Minutes == 1440 ? " day" : " days") + " before";
				if (Minutes % 60 == 0)
					return (Minutes / 60) + (Minutes == 60 ? " hour" : " hours") + " before";
				return Minutes + " minutes before";
			}
		}

		private void InitializeComponent()
		{
			this.labelSubject = new Label();
			this.textSubject = new TextBox();
			this.labelLocation = new Label();
			this.textLocation = new TextBox();
			this.labelStart = new Label();
			this.dateStart = new DateTimePicker();
			this.timeStart = new DateTimePicker();
			this.labelEnd = new Label();
			this.dateEnd = new DateTimePicker();
			this.timeEnd = new DateTimePicker();
			this.checkAllDay = new CheckBox();
			this.checkReminder = new CheckBox();
			this.comboReminder = new ComboBox();
			this.labelRepeat = new Label();
			this.comboRepeat = new ComboBox();
			this.checkUntil = new CheckBox();
			this.dateUntil = new DateTimePicker();
			this.textDescription = new TextBox();
			this.buttonSave = new Button();
			this.buttonCancel = new Button();
			this.tabs = new TabControl();
			this.pageEvent = new TabPage();
			this.pageAttendees = new TabPage();
			this.freebusy = new Controls.controlFreebusy.controlFreebusy();
			this.labelResponse = new Label();
			this.comboResponse = new Controls.ComboBoxParticipationStatus();
			this.SuspendLayout();

			this.labelSubject.AutoSize = true;
			this.labelSubject.Location = new Point(12, 15);
			this.labelSubject.Name = "labelSubject";
			this.labelSubject.Text = Resources.UI_base.Subject + ":";

			this.textSubject.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
			this.textSubject.Location = new Point(100, 12);
			this.textSubject.Size = new Size(408, 20);
			this.textSubject.Name = "textSubject";

			this.labelLocation.AutoSize = true;
			this.labelLocation.Location = new Point(12, 41);
			this.labelLocation.Name = "labelLocation";
			this.labelLocation.Text = Resources.UI_base.Location + ":";

			this.textLocation.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
			this.textLocation.Location = new Point(100, 38);
			this.textLocation.Size = new Size(408, 20);
			this.textLocation.Name = "textLocation";

			this.labelStart.AutoSize = true;
			this.labelStart.Location = new Point(12, 71);
			this.labelStart.Name = "labelStart";
			this.labelStart.Text = Resources.UI_base.Start + ":";

			this.dateStart.Format = DateTimePickerFormat.Short;
			this.dateStart.Location = new Point(100, 68);
			this.dateStart.Size = new Size(110, 20);
			this.dateStart.Name = "dateStart";

			this.timeStart.Format = DateTimePickerFormat.Time;
			this.timeStart.ShowUpDown = true;
			this.timeStart.Location = new Point(216, 68);
			this.timeStart.Size = new Size(90, 20);
			this.timeStart.Name = "timeStart";

			this.checkAllDay.AutoSize = true;
			this.checkAllDay.Location = new Point(320, 70);
			this.checkAllDay.Name = "checkAllDay";
			this.checkAllDay.Text = "&All day";
			this.checkAllDay.CheckedChanged += checkAllDay_CheckedChanged;

			this.labelEnd.AutoSize = true;
			this.labelEnd.Location = new Point(12, 97);
			this.labelEnd.Name = "labelEnd";
			this.labelEnd.Text = Resources.UI_base.End + ":";

			this.dateEnd.Format = DateTimePickerFormat.Short;
			this.dateEnd.Location = new Point(100, 94);
			this.dateEnd.Size = new Size(110, 20);
			this.dateEnd.Name = "dateEnd";

			this.timeEnd.Format = DateTimePickerFormat.Time;
			this.timeEnd.ShowUpDown = true;
			this.timeEnd.Location = new Point(216, 94);
			this.timeEnd.Size = new Size(90, 20);
			this.timeEnd.Name = "timeEnd";

			this.checkReminder.AutoSize = true;
			this.checkReminder.Location = new Point(12, 126);
			this.checkReminder.Name = "checkReminder";
			this.checkReminder.Text = Resources.UI_base.Reminder + ":";
			this.checkReminder.CheckedChanged += checkAllDay_CheckedChanged;

			this.comboReminder.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboReminder.Location = new Point(100, 123);
			this.comboReminder.Size = new Size(206, 21);
			this.comboReminder.Name = "comboReminder";
			foreach (int minutes in ReminderMinutes)
				this.comboReminder.Items.Add(new ReminderChoice(minutes));

			this.labelRepeat.AutoSize = true;
			this.labelRepeat.Location = new Point(12, 155);
			this.labelRepeat.Name = "labelRepeat";
			this.labelRepeat.Text = "&Repeat:";

			this.comboRepeat.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboRepeat.Location = new Point(100, 152);
			this.comboRepeat.Size = new Size(206, 21);
			this.comboRepeat.Name = "comboRepeat";
			this.comboRepeat.Items.AddRange(frequencyNames);
			this.comboRepeat.SelectedIndexChanged += checkAllDay_CheckedChanged;

			this.checkUntil.AutoSize = true;
			this.checkUntil.Location = new Point(320, 154);
			this.checkUntil.Name = "checkUntil";
			this.checkUntil.Text = "&Until";
			this.checkUntil.CheckedChanged += checkAllDay_CheckedChanged;

			this.dateUntil.Format = DateTimePickerFormat.Short;
			this.dateUntil.Location = new Point(390, 152);
			this.dateUntil.Size = new Size(118, 20);
			this.dateUntil.Name = "dateUntil";

			this.textDescription.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom;
			this.textDescription.AcceptsReturn = true;
			this.textDescription.Multiline = true;
			this.textDescription.ScrollBars = ScrollBars.Vertical;
			this.textDescription.Location = new Point(12, 184);
			this.textDescription.Size = new Size(496, 170);
			this.textDescription.Name = "textDescription";

			// The fields above lie on the event page, the attendees below on the attendees page.
			this.freebusy.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom;
			this.freebusy.Location = new Point(12, 12);
			this.freebusy.Size = new Size(496, 308);
			this.freebusy.Name = "freebusy";

			this.labelResponse.Anchor = AnchorStyles.Left | AnchorStyles.Bottom;
			this.labelResponse.AutoSize = true;
			this.labelResponse.Location = new Point(12, 333);
			this.labelResponse.Name = "labelResponse";
			this.labelResponse.Text = "Your &response:";

			this.comboResponse.Anchor = AnchorStyles.Left | AnchorStyles.Bottom;
			this.comboResponse.Location = new Point(120, 330);
			this.comboResponse.Size = new Size(186, 21);
			this.comboResponse.Name = "comboResponse";

			this.tabs.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom;
			this.tabs.Location = new Point(6, 6);
			this.tabs.Size = new Size(520, 388);
			this.tabs.Name = "tabs";
			// The pages are laid out at this size and join the tabs once filled, which then fit
			// them (and what is anchored on them) to their room.
			this.pageEvent.Name = "pageEvent";
			this.pageEvent.Text = "Event";
			this.pageEvent.Size = new Size(520, 362);
			this.pageAttendees.Name = "pageAttendees";
			this.pageAttendees.Text = "Attendees";
			this.pageAttendees.Size = new Size(520, 362);

			this.buttonSave.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
			this.buttonSave.Location = new Point(364, 400);
			this.buttonSave.Size = new Size(75, 23);
			this.buttonSave.Name = "buttonSave";
			this.buttonSave.Text = "&Save";
			this.buttonSave.Click += buttonSave_Click;

			this.buttonCancel.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new Point(445, 400);
			this.buttonCancel.Size = new Size(75, 23);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.Click += delegate { Close(); };

			this.CancelButton = this.buttonCancel;
			this.ClientSize = new Size(532, 435);
			this.pageEvent.Controls.Add(this.labelSubject);
			this.pageEvent.Controls.Add(this.textSubject);
			this.pageEvent.Controls.Add(this.labelLocation);
			this.pageEvent.Controls.Add(this.textLocation);
			this.pageEvent.Controls.Add(this.labelStart);
			this.pageEvent.Controls.Add(this.dateStart);
			this.pageEvent.Controls.Add(this.timeStart);
			this.pageEvent.Controls.Add(this.checkAllDay);
			this.pageEvent.Controls.Add(this.labelEnd);
			this.pageEvent.Controls.Add(this.dateEnd);
			this.pageEvent.Controls.Add(this.timeEnd);
			this.pageEvent.Controls.Add(this.checkReminder);
			this.pageEvent.Controls.Add(this.comboReminder);
			this.pageEvent.Controls.Add(this.labelRepeat);
			this.pageEvent.Controls.Add(this.comboRepeat);
			this.pageEvent.Controls.Add(this.checkUntil);
			this.pageEvent.Controls.Add(this.dateUntil);
			this.pageEvent.Controls.Add(this.textDescription);
			this.pageAttendees.Controls.Add(this.freebusy);
			this.pageAttendees.Controls.Add(this.labelResponse);
			this.pageAttendees.Controls.Add(this.comboResponse);
			this.tabs.TabPages.Add(this.pageEvent);
			this.tabs.TabPages.Add(this.pageAttendees);
			this.Controls.Add(this.tabs);
			this.Controls.Add(this.buttonSave);
			this.Controls.Add(this.buttonCancel);
			this.MinimumSize = new Size(472, 396);
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Name = "formEvent";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
