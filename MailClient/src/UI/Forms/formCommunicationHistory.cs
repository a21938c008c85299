/*
 * Lists a contact's communication history in three columns: a direction arrow, the message text
 * and the date. The constructor starts the lookup on a CommunicationHistory. Each ListUpdated
 * event queues fillList on this window through Marshaling.SafeBeginInvoke, and fillList clears the
 * list and rebuilds it from the history's Items. Each row keeps its CommunicationHistoryItem in
 * Tag. On a double click, only items whose Object is a MailItem open in formMail, and other
 * entries are ignored.
 */
using System;
using System.Windows.Forms;
using MailClient.Storage.Application.Contact;
using MailClient.Storage.Application.Mail;
using MailClient.UI.History;
using ControlSidebar_base = MailClient.Resources.UI.Controls.ControlSidebar_base;

namespace MailClient.UI.Forms
{
	/// <summary>
	/// A window that lists the communication history of a contact: its messages, chats and calls,
	/// oldest first. A double click on a message opens it.
	/// </summary>
	public class formCommunicationHistory : Form
	{
		private readonly CommunicationHistory communicationHistory = new CommunicationHistory();
		private readonly ListView listView = new ListView();

		public formCommunicationHistory(ContactItem contact)
		{
			Text = ControlSidebar_base.CommunicationHistory + " - " + contact.FileAs;
			ClientSize = new System.Drawing.Size(520, 360);
			StartPosition = FormStartPosition.CenterParent;

			listView.Dock = DockStyle.Fill;
			listView.View = View.Details;
			listView.FullRowSelect = true;
			listView.HeaderStyle = ColumnHeaderStyle.None;
			// The first column holds only the arrow icon; its text is always empty.
			listView.Columns.Add(String.Empty, 24);
			listView.Columns.Add(String.Empty, 330);
			listView.Columns.Add(String.Empty, 140);
			// The order of the images is the index fillList picks: 0 is the incoming arrow and 1
			// the outgoing one.
			listView.SmallImageList = new ImageList();
			listView.SmallImageList.Images.Add(Properties.Resources.arrow_incoming);
			listView.SmallImageList.Images.Add(Properties.Resources.arrow_outgoing);
			listView.DoubleClick += listView_DoubleClick;
			Controls.Add(listView);

			// Subscribing before GetHistoryFor ensures that an update raised during the request
			// still refills the list.
			communicationHistory.ListUpdated += communicationHistory_ListUpdated;
			communicationHistory.GetHistoryFor(contact);
		}

		private void communicationHistory_ListUpdated(object sender, EventArgs e)
		{
			Marshaling.SafeBeginInvoke(this, new MethodInvoker(fillList));
		}

		private void fillList()
		{
			listView.BeginUpdate();
			listView.Items.Clear();
			foreach (CommunicationHistoryItem item in communicationHistory.Items)
			{
				// Any direction other than Incoming gets image 1, the outgoing arrow.
				ListViewItem row = new ListViewItem(String.Empty, item.Direction == HistoryItemDirection.Incoming ? 0 : 1);
				row.SubItems.Add(item.Message);
				row.SubItems.Add(item.Date.ToString("g"));
				row.Tag = item;
				listView.Items.Add(row);
			}
			listView.EndUpdate();
		}

		private void listView_DoubleClick(object sender, EventArgs e)
		{
			if (listView.FocusedItem == null)
				return;

			// The "as" cast yields null for a chat, a call or a missing object, so only mail items
			// open.
			MailItem mail = ((CommunicationHistoryItem)listView.FocusedItem.Tag).Object as MailItem;
			if (mail != null)
				formMail.ShowMailForm(mail);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				communicationHistory.Dispose();

			base.Dispose(disposing);
		}
	}
}
