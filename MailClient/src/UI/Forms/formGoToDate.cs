/*
 * Lets the user pick a date and a calendar view: the constructor seeds the date picker and the
 * view list, and once the dialog closes the caller reads SelectedDate and SelectedShowIn, which
 * turns the list index back into a CalendarViewType.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MailClient.UI.Forms
{
	/// <summary>
	/// Dialog that asks for a date to show in the calendar and the view to show it in.
	/// </summary>
	public class formGoToDate : Form
	{
		/// <summary>
		/// The values 0 to 3 double as indexes into the four items of comboBoxShowIn, so adding or
		/// reordering a member needs the same change to that list.
		/// </summary>
		public enum CalendarViewType
		{
			DayView,
			WorkWeekView,
			WeekView,
			MonthView
		}

		private IContainer components;
		private Label labelDate;
		private DateTimePicker dateTimePicker;
		private Label labelShowIn;
		private ComboBox comboBoxShowIn;
		private Button buttonOk;
		private Button buttonCancel;

		/// <summary>
		/// The date picker starts at date and the list of views at view.
		/// </summary>
		public formGoToDate(DateTime date, CalendarViewType view)
		{
			InitializeComponent();

			// A date outside the picker's MinDate to MaxDate range throws here.
			dateTimePicker.Value = date.Date;
			comboBoxShowIn.SelectedIndex = (int)view;
		}

		/// <summary>
		/// The chosen date, at midnight.
		/// </summary>
		public DateTime SelectedDate
		{
			get { return dateTimePicker.Value.Date; }
		}

		/// <summary>
		/// The chosen view; the entries of the list follow the order of CalendarViewType.
		/// </summary>
		public CalendarViewType SelectedShowIn
		{
			get { return (CalendarViewType)comboBoxShowIn.SelectedIndex; }
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new Container();
			this.labelDate = new Label();
			this.dateTimePicker = new DateTimePicker();
			this.labelShowIn = new Label();
			this.comboBoxShowIn = new ComboBox();
			this.buttonOk = new Button();
			this.buttonCancel = new Button();
			this.SuspendLayout();
			// 
			// labelDate
			// 
			this.labelDate.AutoSize = true;
			this.labelDate.Location = new Point(12, 16);
			this.labelDate.Name = "labelDate";
			this.labelDate.Text = "&Date:";
			// 
			// dateTimePicker
			// 
			this.dateTimePicker.Format = DateTimePickerFormat.Long;
			this.dateTimePicker.Location = new Point(90, 12);
			this.dateTimePicker.Name = "dateTimePicker";
			this.dateTimePicker.Size = new Size(210, 20);
			this.dateTimePicker.TabIndex = 0;
			// 
			// labelShowIn
			// 
			this.labelShowIn.AutoSize = true;
			this.labelShowIn.Location = new Point(12, 48);
			this.labelShowIn.Name = "labelShowIn";
			this.labelShowIn.Text = "&Show in:";
			// 
			// comboBoxShowIn
			// 
			this.comboBoxShowIn.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboBoxShowIn.Items.AddRange(new object[] { "Day view", "Work week view", "Week view", "Month view" });
			this.comboBoxShowIn.Location = new Point(90, 44);
			this.comboBoxShowIn.Name = "comboBoxShowIn";
			this.comboBoxShowIn.Size = new Size(210, 21);
			this.comboBoxShowIn.TabIndex = 1;
			// 
			// buttonOk
			// 
			this.buttonOk.DialogResult = DialogResult.OK;
			this.buttonOk.Location = new Point(144, 80);
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.Size = new Size(75, 23);
			this.buttonOk.TabIndex = 2;
			this.buttonOk.Text = "OK";
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new Point(225, 80);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new Size(75, 23);
			this.buttonCancel.TabIndex = 3;
			this.buttonCancel.Text = "Cancel";
			// 
			// formGoToDate
			// 
			this.AcceptButton = this.buttonOk;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new Size(314, 115);
			this.Controls.Add(this.labelDate);
			this.Controls.Add(this.dateTimePicker);
			this.Controls.Add(this.labelShowIn);
			this.Controls.Add(this.comboBoxShowIn);
			this.Controls.Add(this.buttonOk);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "formGoToDate";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Go to Date";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
