/*
 * Fills the list from every contact item in all folders, and rebuilds it on load and on each
 * change to the filter box. In ChooseEmail mode each non-empty address of a contact is its own
 * row, and the Add button, a double-click or OK merges the selected rows' addresses into
 * textUsers. In ChooseContact mode each contact is one row, and OK or a double-click closes the
 * dialog only while a row is selected. Every row carries an Entry in its Tag, and both modes read
 * the choice from it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using MailClient.Contact;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Contact;

namespace MailClient.UI.Forms
{
	/// <summary>
	/// Picks from the contacts of all folders: either e-mail addresses, which collect in
	/// textUsers separated by ';' (the box can be edited and starts with what the caller put in
	/// it), or one contact (SelectedContact). The box above the list narrows it to the contacts
	/// whose name or address contains the text.
	/// </summary>
	public class formSelectContact : Form
	{
		public enum SelectContactType
		{
			/// <summary>
			/// E-mail addresses are collected in textUsers.
			/// </summary>
			ChooseEmail,

			/// <summary>
			/// One contact is chosen (SelectedContact).
			/// </summary>
			ChooseContact
		}

		private readonly SelectContactType selectType;
		private readonly bool includeDistributionLists;

		private TextBox textFilter;
		private ListView listContacts;
		private Button buttonAdd;
		private Label labelUsers;
		/// <summary>
		/// The chosen addresses, each followed by ';'.
		/// </summary>
		public TextBox textUsers;
		private Button buttonOk;
		private Button buttonCancel;

		/// <param name="selectType">What is picked.</param>
		/// <param name="includeDistributionLists">Whether distribution lists are listed too.</param>
		public formSelectContact(SelectContactType selectType, bool includeDistributionLists)
		{
			InitializeComponent();

			this.selectType = selectType;
			this.includeDistributionLists = includeDistributionLists;
			bool chooseEmail = selectType == SelectContactType.ChooseEmail;
			// In ChooseContact mode the address controls are hidden and the list is stretched down
			// to where textUsers ends, filling the freed space.
			buttonAdd.Visible = labelUsers.Visible = textUsers.Visible = chooseEmail;
			listContacts.MultiSelect = chooseEmail;
			if (!chooseEmail)
				listContacts.Height = textUsers.Bottom - listContacts.Top;
			this.Text = chooseEmail ? "Select addresses" : "Select contact";
		}

		/// <summary>
		/// The contact selected in the list, or null.
		/// </summary>
		public ContactItem SelectedContact
		{
			get
			{
				if (listContacts.SelectedItems.Count == 0)
					return null;
				// MultiSelect is off in ChooseContact mode, so the first selected row is the only
				// one there.
				return ((Entry)listContacts.SelectedItems[0].Tag).Contact;
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			fillList();
		}

		private void fillList()
		{
			string filter = textFilter.Text.Trim();
			listContacts.BeginUpdate();
			listContacts.Items.Clear();
			// The list is cleared and rebuilt on every call, so a change of filter drops the
			// current selection.
			foreach (ContactItem contact in Folder.AllItems.ContactItems)
			{
				if (contact.Type == ContactType.DistributionList && !includeDistributionLists)
					continue;

				if (selectType == SelectContactType.ChooseContact)
				{
					// One row per contact, whose second column shows what ContactUtils returns for
					// all its addresses; the Entry carries no address.
					string address = ContactUtils.GetContactEmails(contact);
					if (matches(filter, contact.Caption, address))
						add(new Entry(contact, null), contact.Caption, address);
					continue;
				}

				// One row per address with text, so a contact with two addresses gives two rows.
				foreach (IContactEmail email in contact.Emails)
				{
					if (email.Email == null || email.Email.Address.Length == 0)
						continue;
					if (matches(filter, contact.Caption, email.Email.Address))
						add(new Entry(contact, email.Email.Address), contact.Caption, email.Email.Address);
				}
			}
			listContacts.EndUpdate();
		}

		private static bool matches(string filter, string name, string address)
		{
			// An empty filter matches everything; otherwise the match is a substring test that
			// ignores case under the current culture, so "ann" matches "Joanne".
			return filter.Length == 0 ||
				name.IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) >= 0 ||
				address.IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) >= 0;
		}

		private void add(Entry entry, string name, string address)
		{
			ListViewItem row = new ListViewItem(new string[] { name, address });
			row.Tag = entry;
			listContacts.Items.Add(row);
		}

		/// <summary>
		/// Appends the addresses of the selected rows to textUsers, each once.
		/// </summary>
		private void addSelected()
		{
			// The text already in the box is kept: "a@x; b@y;" gives [a@x, b@y], with the empty
			// piece after the last ';' dropped and each piece trimmed.
			List<string> present = new List<string>(textUsers.Text.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
			for (int i = 0; i < present.Count; i++)
				present[i] = present[i].Trim();

			foreach (ListViewItem row in listContacts.SelectedItems)
			{
				string address = ((Entry)row.Tag).Address;
				// The comparison ignores case, so "A@x" is not added next to "a@x". Each address
				// added joins present, so two selected rows with the same address also yield it
				// once.
				if (present.Exists(delegate(string other) { return String.Equals(other, address, StringComparison.OrdinalIgnoreCase); }))
					continue;
				present.Add(address);
			}

			// An empty list leaves the box empty; [a@x, b@y] becomes "a@x;b@y;".
			textUsers.Text = present.Count == 0 ? String.Empty : String.Join(";", present.ToArray()) + ";";
		}

		private void listContacts_DoubleClick(object sender, EventArgs e)
		{
			if (selectType == SelectContactType.ChooseEmail)
			{
				// In address mode a double-click only adds the address; the dialog stays open.
				addSelected();
			}
			else if (SelectedContact != null)
			{
				this.DialogResult = DialogResult.OK;
				Close();
			}
		}

		private void buttonOk_Click(object sender, EventArgs e)
		{
			// Rows selected but not yet added count as chosen.
			if (selectType == SelectContactType.ChooseEmail && listContacts.SelectedItems.Count > 0)
				addSelected();
			// With no contact selected, the result None keeps the dialog open.
			if (selectType == SelectContactType.ChooseContact && SelectedContact == null)
				this.DialogResult = DialogResult.None;
			else
				this.DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// One row of the list: a contact, and the address of the row when addresses are picked.
		/// </summary>
		private class Entry
		{
			public readonly ContactItem Contact;
			/// <summary>
			/// Null in ChooseContact mode; addSelected reads it only in ChooseEmail mode.
			/// </summary>
			public readonly string Address;

			public Entry(ContactItem contact, string address)
			{
				Contact = contact;
				Address = address;
			}
		}

		private void InitializeComponent()
		{
			this.textFilter = new TextBox();
			this.listContacts = new ListView();
			this.buttonAdd = new Button();
			this.labelUsers = new Label();
			this.textUsers = new TextBox();
			this.buttonOk = new Button();
			this.buttonCancel = new Button();
			this.SuspendLayout();

			this.textFilter.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
			this.textFilter.Location = new Point(12, 12);
			this.textFilter.Size = new Size(416, 20);
			this.textFilter.Name = "textFilter";
			this.textFilter.TextChanged += delegate { fillList(); };

			this.listContacts.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom;
			this.listContacts.FullRowSelect = true;
			this.listContacts.HideSelection = false;
			this.listContacts.View = View.Details;
			this.listContacts.Columns.Add("Name", 200);
			this.listContacts.Columns.Add(Resources.UI_base.Email, 200);
			this.listContacts.Location = new Point(12, 40);
			this.listContacts.Size = new Size(416, 230);
			this.listContacts.Name = "listContacts";
			this.listContacts.DoubleClick += listContacts_DoubleClick;

			this.buttonAdd.Anchor = AnchorStyles.Left | AnchorStyles.Bottom;
			this.buttonAdd.Location = new Point(12, 278);
			this.buttonAdd.Size = new Size(75, 23);
			this.buttonAdd.Name = "buttonAdd";
			this.buttonAdd.Text = "&Add";
			this.buttonAdd.Click += delegate { addSelected(); };

			this.labelUsers.Anchor = AnchorStyles.Left | AnchorStyles.Bottom;
			this.labelUsers.AutoSize = true;
			this.labelUsers.Location = new Point(96, 283);
			this.labelUsers.Name = "labelUsers";
			this.labelUsers.Text = "Chosen:";

			this.textUsers.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
			this.textUsers.Location = new Point(150, 280);
			this.textUsers.Size = new Size(278, 20);
			this.textUsers.Name = "textUsers";

			this.buttonOk.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
			this.buttonOk.Location = new Point(272, 312);
			this.buttonOk.Size = new Size(75, 23);
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.Text = "OK";
			this.buttonOk.Click += buttonOk_Click;

			this.buttonCancel.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new Point(353, 312);
			this.buttonCancel.Size = new Size(75, 23);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Text = "Cancel";

			this.AcceptButton = this.buttonOk;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new Size(440, 347);
			this.Controls.Add(this.textFilter);
			this.Controls.Add(this.listContacts);
			this.Controls.Add(this.buttonAdd);
			this.Controls.Add(this.labelUsers);
			this.Controls.Add(this.textUsers);
			this.Controls.Add(this.buttonOk);
			this.Controls.Add(this.buttonCancel);
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Name = "formSelectContact";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
