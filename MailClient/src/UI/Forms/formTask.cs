/*
 * Edits one task in a window that is either new, made by the folder constructor, or existing, made
 * by the item constructor, and the public ShowTaskForm methods build and show it. Opening an
 * occurrence first asks, through formEvent, whether to edit that occurrence or its whole series.
 * Save checks the dates and then goes one of two ways. A new task is built by createTask, filled
 * by apply and added to folder.TaskItems; an existing one is changed by apply between BeginUpdate
 * and EndUpdate. The reminder list, its choices and the occurrence question all come from
 * formEvent.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MailClient.Schedule;
using MailClient.Schedule.Recurrence;
using MailClient.Schedule.Task;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Task;
using TimeZoneInfo = MailClient.TimeZone.TimeZoneInfo;

namespace MailClient.UI.Forms
{
	/// <summary>
	/// The window of a task: subject, start and due dates (each may be left out), status and
	/// percent done, a reminder and a description. Save stores a new task in its folder, or
	/// writes the changes of an existing one in one update. Completing a task sets it to 100
	/// percent and notes when it was completed.
	/// </summary>
	public class formTask : Form
	{
		/// <summary>
		/// The states offered, in the order of the list.
		/// </summary>
		private static readonly TaskStatus[] statuses =
			{ TaskStatus.NoStatus, TaskStatus.NeedsAction, TaskStatus.InProcess, TaskStatus.Completed, TaskStatus.Cancelled };
		/// <summary>
		/// Matched to statuses by index, since comboStatus.SelectedIndex is used directly as an
		/// index into statuses; both arrays must keep the same length and order.
		/// </summary>
		private static readonly string[] statusNames = { "Not started", "Needs action", "In progress", "Completed", "Cancelled" };

		/// <summary>
		/// Only the new-task constructor sets folder and only the other sets item, so
		/// buttonSave_Click uses item == null to tell a new task from an existing one.
		/// </summary>
		private readonly Folder folder;
		private readonly TaskItem item;

		private Label labelSubject;
		private TextBox textSubject;
		private CheckBox checkStart;
		private DateTimePicker dateStart;
		private CheckBox checkDue;
		private DateTimePicker dateDue;
		private Label labelStatus;
		private ComboBox comboStatus;
		private Label labelPercent;
		private NumericUpDown numericPercent;
		private CheckBox checkReminder;
		private ComboBox comboReminder;
		private TextBox textDescription;
		private Button buttonSave;
		private Button buttonCancel;

		/// <summary>
		/// A new task in the folder, starting at start and not yet due.
		/// </summary>
		private formTask(Folder folder, DateTime start)
		{
			InitializeComponent();

			this.folder = folder;
			this.Text = "New task";
			checkStart.Checked = true;
			dateStart.Value = start.Date;
			// checkDue stays unchecked, so this due date is only a suggestion until the user ticks
			// it. For a start of 5 May 14:30 the pickers show 5 May and 6 May.
			dateDue.Value = start.Date.AddDays(1);
			comboStatus.SelectedIndex = 0;
			comboReminder.SelectedIndex = 0;
			refreshEnabled();
		}

		/// <summary>
		/// An existing task.
		/// </summary>
		private formTask(TaskItem item)
		{
			InitializeComponent();

			this.item = item;
			this.Text = item.Summary;
			textSubject.Text = item.Summary;
			textDescription.Text = item.Description;

			DateTime start = item.StartLocal;
			DateTime due = item.EndLocal;
			// DateTime.MinValue marks a missing date; an unchecked picker shows today instead.
			checkStart.Checked = start != DateTime.MinValue;
			dateStart.Value = checkStart.Checked ? start.Date : DateTime.Today;
			checkDue.Checked = due != DateTime.MinValue;
			dateDue.Value = checkDue.Checked ? due.Date : DateTime.Today;
			// A series keeps its dates in its rule, which this window does not change.
			checkStart.Enabled = checkDue.Enabled = item.Type != RecurringItemType.Recurring;

			// A status that is not in the list gives -1 from IndexOf, which Math.Max turns into 0,
			// "Not started".
			comboStatus.SelectedIndex = Math.Max(0, Array.IndexOf(statuses, item.Status));
			// NumericUpDown throws when Value falls outside 0..100, so the stored percent is
			// clamped first, for example 150 becomes 100.
			numericPercent.Value = Math.Max(0, Math.Min(100, item.PercentComplete));

			// A negative advance means no reminder; in that case 0 minutes is looked up.
			checkReminder.Checked = item.ReminderAdvance.Ticks >= 0;
			// The cast drops fractions, so an advance of 7.5 minutes is shown as 7.
			int minutes = checkReminder.Checked ? (int)item.ReminderAdvance.TotalMinutes : 0;
			int index = Array.IndexOf(formEvent.ReminderMinutes, minutes);
			// An advance that is not in formEvent.ReminderMinutes gets its own choice added to the
			// end of the list, so saving keeps the value.
			if (index < 0)
			{
				comboReminder.Items.Add(new formEvent.ReminderChoice(minutes));
				index = comboReminder.Items.Count - 1;
			}
			comboReminder.SelectedIndex = index;
			refreshEnabled();
		}

		/// <summary>
		/// Opens the window of a new task in the folder.
		/// </summary>
		public static formTask ShowTaskForm(Folder folder, DateTime start)
		{
			formTask form = new formTask(folder, start);
			form.Show();
			return form;
		}

		/// <summary>
		/// Opens the window of a task. For an occurrence of a series the user chooses between the
		/// occurrence and the whole series; null is returned when that choice is cancelled.
		/// </summary>
		public static formTask ShowTaskForm(TaskItem item)
		{
			// Only occurrences and overridden occurrences ask. Result 100 keeps the occurrence,
			// 101 switches to its parent series, and any other result opens no window.
			if (item.Type == RecurringItemType.Occurrence || item.Type == RecurringItemType.Overriden)
			{
				switch (formEvent.AskOccurrenceOrSeries(item))
				{
					case 100:
						break;
					case 101:
						item = (TaskItem)item.ParentItem;
						break;
					default:
						return null;
				}
			}

			formTask form = new formTask(item);
			form.Show();
			return form;
		}

		private void refreshEnabled()
		{
			// A disabled checkbox, as on a series, keeps its picker disabled even while it is
			// checked.
			dateStart.Enabled = checkStart.Checked && checkStart.Enabled;
			dateDue.Enabled = checkDue.Checked && checkDue.Enabled;
			comboReminder.Enabled = checkReminder.Checked;
		}

		private void comboStatus_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Choosing Completed raises the percent to 100; choosing any other status leaves the
			// percent as it is.
			if (statuses[comboStatus.SelectedIndex] == TaskStatus.Completed)
				numericPercent.Value = 100;
		}

		private TimeSpan reminderAdvance()
		{
			// -1 tick is the "no reminder" value of the schedule items.
			if (!checkReminder.Checked)
				return new TimeSpan(-1);
			formEvent.ReminderChoice choice = comboReminder.SelectedItem as formEvent.ReminderChoice;
			// With no selected choice the reminder is 0 minutes before.
			return TimeSpan.FromMinutes(choice == null ? 0 : choice.Minutes);
		}

		private void buttonSave_Click(object sender, EventArgs e)
		{
			DateTime start = checkStart.Checked ? dateStart.Value.Date : DateTime.MinValue;
			DateTime due = checkDue.Checked ? dateDue.Value.Date : DateTime.MinValue;
			// Dates are compared only when both are set; equal dates pass.
			if (start != DateTime.MinValue && due != DateTime.MinValue && due < start)
			{
				MessageBox.Show(this, "The task cannot be due before it starts.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			try
			{
				if (item == null)
				{
					TaskItem newItem = createTask(start, due);
					apply(newItem, start, due);
					folder.TaskItems.Add(newItem);
				}
				else
				{
					item.BeginUpdate();
					// The finally block makes sure EndUpdate follows BeginUpdate even when a
					// setter in apply throws.
					try
					{
						apply(item, start, due);
					}
					finally
					{
						item.EndUpdate();
					}
				}
			}
			catch (MailExceptions.OperationException ex)
			{
				// The window stays open with the user's entries, so Save can be tried again.
				MessageBox.Show(this, ex.Message, Resources.UI.Forms.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			this.DialogResult = DialogResult.OK;
			Close();
		}

		private TaskItem createTask(DateTime start, DateTime due)
		{
			TimeZoneInfo zone = TimeZoneInfo.Local;
			TaskComposer composer = new TaskComposer(null, null, DateTime.UtcNow,
				start, zone.ConvertTimeToUtc(start), zone, due, zone.ConvertTimeToUtc(due), zone,
				DateTime.MinValue, (int)numericPercent.Value, statuses[comboStatus.SelectedIndex],
				textSubject.Text, textDescription.Text, String.Empty, null, null, null, String.Empty,
				String.Empty, new ScheduleClass(StandardScheduleClass.Public), ScheduleTransparency.Opaque,
				reminderAdvance(), default(DateTime), DateTime.MinValue, DateTime.MinValue, zone, null);
			return new TaskItem(composer);
		}

		/// <summary>
		/// Writes the fields to the task; the dates of a series stay as its rule has them.
		/// </summary>
		private void apply(TaskItem target, DateTime start, DateTime due)
		{
			target.Summary = textSubject.Text;
			target.Description = textDescription.Text;
			target.ReminderAdvance = reminderAdvance();
			// A series keeps its dates as its rule has them.
			if (target.Type != RecurringItemType.Recurring)
			{
				target.StartLocal = start;
				target.EndLocal = due;
			}

			TaskStatus status = statuses[comboStatus.SelectedIndex];
			target.Status = status;
			target.PercentComplete = (int)numericPercent.Value;
			if (status == TaskStatus.Completed)
			{
				// The completion time is set only the first time; saving a completed task again
				// keeps the first time, and any other status clears it.
				if (target.Completed == DateTime.MinValue)
					target.Completed = DateTime.Now;
			}
			else
			{
				target.Completed = DateTime.MinValue;
			}
		}

		private void check_CheckedChanged(object sender, EventArgs e)
		{
			refreshEnabled();
		}

		private void InitializeComponent()
		{
			this.labelSubject = new Label();
			this.textSubject = new TextBox();
			this.checkStart = new CheckBox();
			this.dateStart = new DateTimePicker();
			this.checkDue = new CheckBox();
			this.dateDue = new DateTimePicker();
			this.labelStatus = new Label();
			this.comboStatus = new ComboBox();
			this.labelPercent = new Label();
			this.numericPercent = new NumericUpDown();
			this.checkReminder = new CheckBox();
			this.comboReminder = new ComboBox();
			this.textDescription = new TextBox();
			this.buttonSave = new Button();
			this.buttonCancel = new Button();
			((ISupportInitialize)this.numericPercent).BeginInit();
			this.SuspendLayout();

			this.labelSubject.AutoSize = true;
			this.labelSubject.Location = new Point(12, 15);
			this.labelSubject.Name = "labelSubject";
			this.labelSubject.Text = Resources.UI_base.Subject + ":";

			this.textSubject.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
			this.textSubject.Location = new Point(100, 12);
			this.textSubject.Size = new Size(408, 20);
			this.textSubject.Name = "textSubject";

			this.checkStart.AutoSize = true;
			this.checkStart.Location = new Point(12, 45);
			this.checkStart.Name = "checkStart";
			this.checkStart.Text = Resources.UI_base.Start + ":";
			this.checkStart.CheckedChanged += check_CheckedChanged;

			this.dateStart.Format = DateTimePickerFormat.Short;
			this.dateStart.Location = new Point(100, 42);
			this.dateStart.Size = new Size(110, 20);
			this.dateStart.Name = "dateStart";

			this.checkDue.AutoSize = true;
			this.checkDue.Location = new Point(260, 45);
			this.checkDue.Name = "checkDue";
			this.checkDue.Text = Resources.UI_base.Due + ":";
			this.checkDue.CheckedChanged += check_CheckedChanged;

			this.dateDue.Format = DateTimePickerFormat.Short;
			this.dateDue.Location = new Point(340, 42);
			this.dateDue.Size = new Size(110, 20);
			this.dateDue.Name = "dateDue";

			this.labelStatus.AutoSize = true;
			this.labelStatus.Location = new Point(12, 75);
			this.labelStatus.Name = "labelStatus";
			this.labelStatus.Text = Resources.UI_base.Status + ":";

			this.comboStatus.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboStatus.Location = new Point(100, 72);
			this.comboStatus.Size = new Size(150, 21);
			this.comboStatus.Name = "comboStatus";
			this.comboStatus.Items.AddRange(statusNames);
			this.comboStatus.SelectedIndexChanged += comboStatus_SelectedIndexChanged;

			this.labelPercent.AutoSize = true;
			this.labelPercent.Location = new Point(260, 75);
			this.labelPercent.Name = "labelPercent";
			this.labelPercent.Text = "% " + Resources.UI_base.Completed + ":";

			this.numericPercent.Location = new Point(380, 72);
			this.numericPercent.Size = new Size(70, 20);
			this.numericPercent.Minimum = 0;
			this.numericPercent.Maximum = 100;
			this.numericPercent.Increment = 25;
			this.numericPercent.Name = "numericPercent";

			this.checkReminder.AutoSize = true;
			this.checkReminder.Location = new Point(12, 104);
			this.checkReminder.Name = "checkReminder";
			this.checkReminder.Text = Resources.UI_base.Reminder + ":";
			this.checkReminder.CheckedChanged += check_CheckedChanged;

			this.comboReminder.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboReminder.Location = new Point(100, 101);
			this.comboReminder.Size = new Size(150, 21);
			this.comboReminder.Name = "comboReminder";
			foreach (int minutes in formEvent.ReminderMinutes)
				this.comboReminder.Items.Add(new formEvent.ReminderChoice(minutes));

			this.textDescription.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom;
			this.textDescription.AcceptsReturn = true;
			this.textDescription.Multiline = true;
			this.textDescription.ScrollBars = ScrollBars.Vertical;
			this.textDescription.Location = new Point(12, 134);
			this.textDescription.Size = new Size(496, 190);
			this.textDescription.Name = "textDescription";

			this.buttonSave.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
			this.buttonSave.Location = new Point(352, 334);
			this.buttonSave.Size = new Size(75, 23);
			this.buttonSave.Name = "buttonSave";
			this.buttonSave.Text = "&Save";
			this.buttonSave.Click += buttonSave_Click;

			this.buttonCancel.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new Point(433, 334);
			this.buttonCancel.Size = new Size(75, 23);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.Click += delegate { Close(); };

			this.CancelButton = this.buttonCancel;
			this.ClientSize = new Size(520, 369);
			this.Controls.Add(this.labelSubject);
			this.Controls.Add(this.textSubject);
			this.Controls.Add(this.checkStart);
			this.Controls.Add(this.dateStart);
			this.Controls.Add(this.checkDue);
			this.Controls.Add(this.dateDue);
			this.Controls.Add(this.labelStatus);
			this.Controls.Add(this.comboStatus);
			this.Controls.Add(this.labelPercent);
			this.Controls.Add(this.numericPercent);
			this.Controls.Add(this.checkReminder);
			this.Controls.Add(this.comboReminder);
			this.Controls.Add(this.textDescription);
			this.Controls.Add(this.buttonSave);
			this.Controls.Add(this.buttonCancel);
			this.MinimumSize = new Size(460, 300);
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Name = "formTask";
			((ISupportInitialize)this.numericPercent).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
