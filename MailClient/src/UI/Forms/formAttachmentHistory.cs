/*
 * Lists, for one contact, the attachments gathered by an AttachmentHistory. The constructor starts
 * the lookup. Each ListUpdated event queues fillList on this window through
 * Marshaling.SafeBeginInvoke, and fillList rebuilds every row from the history's current Items.
 * Each row keeps its AttachmentHistoryItem in Tag, so a double click can pass that item's
 * attachment to CommonOperations.OpenOrSaveAttachment. The history is disposed along with the
 * window.
 */
using System;
using System.Windows.Forms;
using MailClient.Storage.Application.Contact;
using MailClient.UI.History;
using MailClient.UI.Mail;
using ControlSidebar_base = MailClient.Resources.UI.Controls.ControlSidebar_base;

namespace MailClient.UI.Forms
{
	/// <summary>
	/// A window that lists the attachments of the messages exchanged with a contact, oldest
	/// first. A double click on an attachment opens or saves it.
	/// </summary>
	public class formAttachmentHistory : Form
	{
		private readonly AttachmentHistory attachmentHistory = new AttachmentHistory();
		private readonly ListView listView = new ListView();
		private readonly IconListManager iconListManager;

		public formAttachmentHistory(ContactItem contact)
		{
			Text = ControlSidebar_base.AttachmentHistory + " - " + contact.FileAs;
			ClientSize = new System.Drawing.Size(520, 360);
			StartPosition = FormStartPosition.CenterParent;

			listView.Dock = DockStyle.Fill;
			listView.View = View.Details;
			listView.FullRowSelect = true;
			listView.HeaderStyle = ColumnHeaderStyle.None;
			listView.Columns.Add(String.Empty, 350);
			listView.Columns.Add(String.Empty, 140);
			listView.SmallImageList = new ImageList();
			// The manager is bound to the list's own small image list, so the icon indexes it
			// returns are valid for the rows of this list.
			iconListManager = new IconListManager(listView.SmallImageList, IconReader.IconSize.Small);
			listView.DoubleClick += listView_DoubleClick;
			Controls.Add(listView);

			// The handler is attached before GetHistoryFor, so no update raised by the request
			// goes unseen.
			attachmentHistory.ListUpdated += attachmentHistory_ListUpdated;
			attachmentHistory.GetHistoryFor(contact);
		}

		private void attachmentHistory_ListUpdated(object sender, EventArgs e)
		{
			Marshaling.SafeBeginInvoke(this, new MethodInvoker(fillList));
		}

		private void fillList()
		{
			listView.BeginUpdate();
			listView.Items.Clear();
			foreach (AttachmentHistoryItem item in attachmentHistory.Items)
			{
				ListViewItem row = new ListViewItem(item.Filename, iconListManager.AddNonexistingFileIcon(item.Filename));
				// "g" is the current culture's short date and short time pattern.
				row.SubItems.Add(item.Date.ToString("g"));
				row.Tag = item;
				listView.Items.Add(row);
			}
			listView.EndUpdate();
		}

		private void listView_DoubleClick(object sender, EventArgs e)
		{
			// The focused row is used, not the selection; with no focused row a double click does
			// nothing.
			if (listView.FocusedItem != null)
				CommonOperations.OpenOrSaveAttachment(this, ((AttachmentHistoryItem)listView.FocusedItem.Tag).Attachment);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				attachmentHistory.Dispose();

			base.Dispose(disposing);
		}
	}
}
