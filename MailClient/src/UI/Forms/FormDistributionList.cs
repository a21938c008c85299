/*
 * Window for a distribution list, shown without blocking through the static
 * ShowDistributionListForm overloads. A new list has a folder and no item; an existing list has an
 * item and no folder. Each row of the member list keeps its MailAddress in Tag, and every path
 * that adds a row goes through addMember, which drops empty entries and duplicates. Save first
 * stores a new list in its folder, then compares the rows with the stored addresses and applies
 * the difference between BeginUpdate and EndUpdate. If storing fails, the error is shown and the
 * window stays open.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using MailClient.Contact;
using MailClient.Mail;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Contact;

namespace MailClient.UI.Forms
{
	/// <summary>
	/// The window of a distribution list: a contact of the list kind whose e-mail addresses are
	/// its members. Members are picked from the contacts or typed in; Save stores a new list in
	/// its folder, or writes the name and the members that were added or removed.
	/// </summary>
	public class FormDistributionList : Form
	{
		/// <summary>
		/// Null when an existing list is edited; it is only read by Save while item is still null.
		/// </summary>
		private readonly Folder folder;
		/// <summary>
		/// Null until a new list is first stored; Save then sets it, so a later Save updates that
		/// list instead of adding another.
		/// </summary>
		private ContactItem item;

		private Label labelName;
		private TextBox textName;
		private ListView listMembers;
		private Button buttonSelect;
		private Button buttonAddNew;
		private Button buttonRemove;
		private Button buttonSave;
		private Button buttonCancel;

		private FormDistributionList(Folder folder, ContactItem item)
		{
			InitializeComponent();

			this.folder = folder;
			this.item = item;
			if (item == null)
			{
				this.Text = "New distribution list";
			}
			else
			{
				this.Text = item.Caption;
				textName.Text = item.Name.DisplayName;
				foreach (IContactEmail email in item.Emails)
					addMember(email.Email);
			}
		}

		/// <summary>
		/// Opens the window of a new distribution list in the folder.
		/// </summary>
		public static FormDistributionList ShowDistributionListForm(Folder folder)
		{
			FormDistributionList form = new FormDistributionList(folder, null);
			form.Show();
			return form;
		}

		/// <summary>
		/// Opens the window of a distribution list.
		/// </summary>
		public static FormDistributionList ShowDistributionListForm(ContactItem item)
		{
			FormDistributionList form = new FormDistributionList(null, item);
			form.Show();
			return form;
		}

		private void addMember(MailAddress address)
		{
			if (address == null || address.Address.Length == 0)
				return;
			foreach (ListViewItem row in listMembers.Items)
			{
				if (String.Equals(((MailAddress)row.Tag).Address, address.Address, StringComparison.OrdinalIgnoreCase))
					return;
			}
			ListViewItem added = new ListViewItem(new string[] { address.Name, address.Address });
			added.Tag = address;
			listMembers.Items.Add(added);
		}

		/// <summary>
		/// The name a stored contact gives the address, if any.
		/// </summary>
		private static string findName(string address)
		{
			// Returns the caption of the first match of the plain Contact type, skipping other
			// lists that hold the address, or an empty string when there is none.
			foreach (ContactItem contact in ContactItem.FindContactByEmail(address))
			{
				if (contact.Type == ContactType.Contact)
					return contact.Caption;
			}
			return String.Empty;
		}

		private void buttonSelect_Click(object sender, EventArgs e)
		{
			using (formSelectContact form = new formSelectContact(formSelectContact.SelectContactType.ChooseEmail, false))
			{
				if (form.ShowDialog(this) != DialogResult.OK)
					return;
				// The picker returns one ';'-separated string; an entry without a display name
				// takes its name from a stored contact through findName.
				foreach (string entry in form.textUsers.Text.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
				{
					MailAddress address = (MailAddress)entry.Trim();
					addMember(address.Name.Length > 0 ? address : new MailAddress(findName(address.Address), address.Address));
				}
			}
		}

		private void buttonAddNew_Click(object sender, EventArgs e)
		{
			using (FormInputBox form = new FormInputBox("Add member", "E-mail address (Name <address>):", String.Empty))
			{
				if (form.ShowDialog(this) == DialogResult.OK && form.Result.Trim().Length > 0)
					addMember((MailAddress)form.Result.Trim());
			}
		}

		private void buttonRemove_Click(object sender, EventArgs e)
		{
			// Each removal changes SelectedItems, so the first selected row is taken again until
			// none are left.
			while (listMembers.SelectedItems.Count > 0)
				listMembers.Items.Remove(listMembers.SelectedItems[0]);
		}

		private void buttonSave_Click(object sender, EventArgs e)
		{
			// With an empty name nothing is stored and the window stays open.
			if (textName.Text.Trim().Length == 0)
			{
				textName.Focus();
				return;
			}

			try
			{
				if (item == null)
				{
					// The new list is added before apply runs. If the add throws, item stays null;
					// if apply throws later, item is already set, so another Save updates the
					// stored list.
					ContactItem newItem = new ContactItem(new ContactComposer(ContactType.DistributionList));
					folder.ContactItems.Add(newItem);
					item = newItem;
				}

				item.BeginUpdate();
				try
				{
					apply();
				}
				finally
				{
					// EndUpdate runs even when apply throws, so the update is always closed.
					item.EndUpdate();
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

		/// <summary>
		/// Writes the name, removes the members no longer listed and adds the new ones, each
		/// under a purpose of its own (EMAIL_1, EMAIL_2, ...).
		/// </summary>
		private void apply()
		{
			if (item.Name.DisplayName != textName.Text.Trim())
				item.Name.DisplayName = textName.Text.Trim();

			// Keyed by address ignoring case, so rows differing only in case collapse into one
			// entry.
			Dictionary<string, MailAddress> members = new Dictionary<string, MailAddress>(StringComparer.OrdinalIgnoreCase);
			foreach (ListViewItem row in listMembers.Items)
			{
				MailAddress address = (MailAddress)row.Tag;
				members[address.Address] = address;
			}

			List<IContactEmail> removed = new List<IContactEmail>();
			HashSet<string> purposes = new HashSet<string>();
			// Addresses still listed keep their stored entry and purpose and are taken out of
			// members, so members ends up holding only the new addresses. Entries to drop are
			// collected first and removed after the loop, not while Emails is being enumerated.
			foreach (IContactEmail email in item.Emails)
			{
				if (members.ContainsKey(email.Email.Address))
				{
					members.Remove(email.Email.Address);
					purposes.Add(email.Purpose);
				}
				else
				{
					removed.Add(email);
				}
			}
			foreach (IContactEmail email in removed)
				item.Emails.Remove(email);

			// Each new address gets the lowest free EMAIL_n: with EMAIL_1 and EMAIL_3 kept, two
			// new members get EMAIL_2 and EMAIL_4. The last argument is true only for the address
			// added while the list holds no entries.
			int number = 1;
			foreach (MailAddress address in members.Values)
			{
				while (purposes.Contains("EMAIL_" + number))
					number++;
				purposes.Add("EMAIL_" + number);
				item.Emails.Add(new MailClient.Contact.ContactEmail(address, "EMAIL_" + number, String.Empty, item.Emails.Count == 0));
			}
		}

		private void InitializeComponent()
		{
			this.labelName = new Label();
			this.textName = new TextBox();
			this.listMembers = new ListView();
			this.buttonSelect = new Button();
			this.buttonAddNew = new Button();
			this.buttonRemove = new Button();
			this.buttonSave = new Button();
			this.buttonCancel = new Button();
			this.SuspendLayout();

			this.labelName.AutoSize = true;
			this.labelName.Location = new Point(12, 15);
			this.labelName.Name = "labelName";
			this.labelName.Text = "&Name:";

			this.textName.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
			this.textName.Location = new Point(80, 12);
			this.textName.Size = new Size(348, 20);
			this.textName.Name = "textName";

			this.listMembers.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom;
			this.listMembers.FullRowSelect = true;
			this.listMembers.HideSelection = false;
			this.listMembers.View = View.Details;
			this.listMembers.Columns.Add("Name", 180);
			this.listMembers.Columns.Add(Resources.UI_base.Email, 200);
			this.listMembers.Location = new Point(12, 42);
			this.listMembers.Size = new Size(416, 230);
			this.listMembers.Name = "listMembers";

			this.buttonSelect.Anchor = AnchorStyles.Left | AnchorStyles.Bottom;
			this.buttonSelect.Location = new Point(12, 280);
			this.buttonSelect.Size = new Size(110, 23);
			this.buttonSelect.Name = "buttonSelect";
			this.buttonSelect.Text = "Select &members...";
			this.buttonSelect.Click += buttonSelect_Click;

			this.buttonAddNew.Anchor = AnchorStyles.Left | AnchorStyles.Bottom;
			this.buttonAddNew.Location = new Point(128, 280);
			this.buttonAddNew.Size = new Size(90, 23);
			this.buttonAddNew.Name = "buttonAddNew";
			this.buttonAddNew.Text = "Add &new...";
			this.buttonAddNew.Click += buttonAddNew_Click;

			this.buttonRemove.Anchor = AnchorStyles.Left | AnchorStyles.Bottom;
			this.buttonRemove.Location = new Point(224, 280);
			this.buttonRemove.Size = new Size(75, 23);
			this.buttonRemove.Name = "buttonRemove";
			this.buttonRemove.Text = "&Remove";
			this.buttonRemove.Click += buttonRemove_Click;

			this.buttonSave.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
			this.buttonSave.Location = new Point(272, 314);
			this.buttonSave.Size = new Size(75, 23);
			this.buttonSave.Name = "buttonSave";
			this.buttonSave.Text = "&Save";
			this.buttonSave.Click += buttonSave_Click;

			this.buttonCancel.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new Point(353, 314);
			this.buttonCancel.Size = new Size(75, 23);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.Click += delegate { Close(); };

			this.CancelButton = this.buttonCancel;
			this.ClientSize = new Size(440, 349);
			this.Controls.Add(this.labelName);
			this.Controls.Add(this.textName);
			this.Controls.Add(this.listMembers);
			this.Controls.Add(this.buttonSelect);
			this.Controls.Add(this.buttonAddNew);
			this.Controls.Add(this.buttonRemove);
			this.Controls.Add(this.buttonSave);
			this.Controls.Add(this.buttonCancel);
			this.MinimumSize = new Size(400, 300);
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Name = "FormDistributionList";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
