using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MailClient.Mail;
using MailClient.Resources;
using MailClient.Schedule.Attendee;

namespace MailClient.UI.Controls.controlFreebusy
{
	/// <summary>
	/// The attendees of an event, one row each: the attendee, typed with the contacts offered
	/// (DataGridAttendeeColumn), and the participation status the attendee gave. The empty row at
	/// the end takes a new attendee.
	/// </summary>
	public class controlFreebusy : UserControl
	{
		private DataGridView dataGrid;
		private DataGridAttendeeColumn columnAttendee;
		private DataGridViewTextBoxColumn columnStatus;

		public controlFreebusy()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Shows the attendees, each with its status.
		/// </summary>
		public void SetAttendees(IEnumerable<IAttendee> attendees)
		{
			dataGrid.Rows.Clear();
			foreach (IAttendee attendee in attendees)
				dataGrid.Rows.Add(new MailAddress(attendee.DisplayName ?? String.Empty, attendee.AttendeeAddress).ToDisplayString(), statusText(attendee.PartStatus));
		}

		/// <summary>
		/// The addresses of the rows, in their order; an empty row gives none.
		/// </summary>
		public MailAddressCollection Attendees
		{
			get
			{
				dataGrid.EndEdit();
				MailAddressCollection addresses = new MailAddressCollection();
				foreach (DataGridViewRow row in dataGrid.Rows)
				{
					foreach (MailAddress address in MailAddressCollection.FromEncodedString(row.Cells[0].Value as string))
						addresses.Add(address);
				}
				return addresses;
			}
		}

		/// <summary>
		/// The status in the words of the participation status list.
		/// </summary>
		private static string statusText(AttendeePartStatus status)
		{
			switch (status == null ? StandardAttendeePartStatus.None : status.PartStatus)
			{
				case StandardAttendeePartStatus.Accepted:
					return UI_base.Attending;
				case StandardAttendeePartStatus.Tentative:
					return UI_base.MaybeAttending;
				case StandardAttendeePartStatus.Declined:
					return UI_base.NotAttending;
				case StandardAttendeePartStatus.NeedsAction:
					return Schedule_base.StatusNeedsAction;
				default:
					return String.Empty;
			}
		}

		private void InitializeComponent()
		{
			this.dataGrid = new DataGridView();
			this.columnAttendee = new DataGridAttendeeColumn();
			this.columnStatus = new DataGridViewTextBoxColumn();
			((System.ComponentModel.ISupportInitialize)this.dataGrid).BeginInit();
			this.SuspendLayout();

			this.columnAttendee.Name = "columnAttendee";
			this.columnAttendee.HeaderText = "Attendee";
			this.columnAttendee.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

			this.columnStatus.Name = "columnStatus";
			this.columnStatus.HeaderText = UI_base.Status;
			this.columnStatus.ReadOnly = true;
			this.columnStatus.Width = 140;

			this.dataGrid.Name = "dataGrid";
			this.dataGrid.Dock = DockStyle.Fill;
			this.dataGrid.AllowUserToResizeRows = false;
			this.dataGrid.RowHeadersVisible = false;
			this.dataGrid.BackgroundColor = System.Drawing.SystemColors.Window;
			this.dataGrid.Columns.AddRange(new DataGridViewColumn[] { this.columnAttendee, this.columnStatus });

			this.Controls.Add(this.dataGrid);
			this.Name = "controlFreebusy";
			this.Size = new System.Drawing.Size(496, 300);
			((System.ComponentModel.ISupportInitialize)this.dataGrid).EndInit();
			this.ResumeLayout(false);
		}
	}
}
