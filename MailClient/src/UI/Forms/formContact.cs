/*
 * Edits one contact, either new in a given folder or existing. Each ShowContactForm opens a
 * non-modal window and returns it. Save trims the input and writes only what differs from the
 * item. The plain fields go through setText, e-mail addresses and phones through setEmail and
 * setPhone, and all of them run inside one BeginUpdate/EndUpdate pair before AddressFields.Apply
 * writes the two addresses. An OperationException during Save is shown in a message box and leaves
 * the window open with its input.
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
	/// The window of a contact: names, company, three e-mail addresses, phones, web page and
	/// birthday; the work and home addresses; notes. Save writes the changes in one update, the
	/// addresses after it (a new contact is first stored in its folder); a field that is emptied
	/// removes the e-mail address or phone it held.
	/// </summary>
	public class formContact : Form
	{
		/// <summary>
		/// Set only by the new-contact constructor; the folder that receives the item on the first
		/// Save.
		/// </summary>
		private readonly Folder folder;
		/// <summary>
		/// Null for a new contact until the first Save stores one; buttonSave_Click uses that null
		/// to tell a new contact from an existing one.
		/// </summary>
		private ContactItem item;

		private TabControl tabs;
		private TextBox textFirstName;
		private TextBox textLastName;
		private TextBox textDisplayName;
		private TextBox textOrganization;
		private TextBox textTitle;
		private TextBox textDepartment;
		private TextBox textEmail1;
		private TextBox textEmail2;
		private TextBox textEmail3;
		private TextBox textWorkPhone;
		private TextBox textHomePhone;
		private TextBox textMobilePhone;
		private TextBox textFax;
		private TextBox textWebPage;
		private CheckBox checkBirthday;
		private DateTimePicker dateBirthday;
		private AddressFields workAddress;
		private AddressFields homeAddress;
		private TextBox textNotes;
		private Button buttonSave;
		private Button buttonCancel;

		/// <summary>
		/// A new contact in the folder.
		/// </summary>
		private formContact(Folder folder)
		{
			InitializeComponent();

			this.folder = folder;
			this.Text = "New contact";
			// Only a starting value for the picker; it is saved only if checkBirthday gets
			// checked.
			dateBirthday.Value = DateTime.Today;
			refreshEnabled();
		}

		/// <summary>
		/// An existing contact.
		/// </summary>
		private formContact(ContactItem item)
		{
			InitializeComponent();

			this.item = item;
			this.Text = item.Caption;

			textFirstName.Text = item.Name.FirstName;
			textLastName.Text = item.Name.LastName;
			textDisplayName.Text = item.Name.DisplayName;
			textOrganization.Text = item.Organization;
			textTitle.Text = item.Title;
			textDepartment.Text = item.Department;
			textEmail1.Text = item.Email1Address;
			textEmail2.Text = item.Email2Address;
			textEmail3.Text = item.Email3Address;
			textWorkPhone.Text = item.WorkPhone;
			textHomePhone.Text = item.HomePhone;
			textMobilePhone.Text = item.MobilePhone;
			textFax.Text = item.FaxWork;
			textWebPage.Text = item.WebPage;
			// DateTime.MinValue stands for "no birthday"; apply writes the same value back when
			// the box is cleared.
			checkBirthday.Checked = item.Birthday != DateTime.MinValue;
			dateBirthday.Value = checkBirthday.Checked ? item.Birthday.Date : DateTime.Today;
			workAddress.Load(item.WorkAddress);
			homeAddress.Load(item.HomeAddress);
			textNotes.Text = item.Comment;
			refreshEnabled();
		}

		/// <summary>
		/// Opens the window of a new contact in the folder.
		/// </summary>
		public static formContact ShowContactForm(Folder folder)
		{
			formContact form = new formContact(folder);
			// Show returns at once, so the caller gets the window while it is still open.
			form.Show();
			return form;
		}

		/// <summary>
		/// Opens the window of a contact.
		/// </summary>
		public static formContact ShowContactForm(ContactItem item)
		{
			formContact form = new formContact(item);
			form.Show();
			return form;
		}

		private void refreshEnabled()
		{
			dateBirthday.Enabled = checkBirthday.Checked;
		}

		private void buttonSave_Click(object sender, EventArgs e)
		{
			// An empty display name falls back to the first and last names. For example, first "
			// Ann " and last "" give "Ann" + " " + "", which is trimmed to "Ann".
			string displayName = textDisplayName.Text.Trim();
			if (displayName.Length == 0)
				displayName = (textFirstName.Text.Trim() + " " + textLastName.Text.Trim()).Trim();

			try
			{
				if (item == null)
				{
					// The item is added to the folder before any field is set. From then on item
					// is no longer null, so a later Save updates this same contact instead of
					// adding another.
					ContactItem newItem = new ContactItem();
					folder.ContactItems.Add(newItem);
					item = newItem;
				}

				// EndUpdate sits in finally, so the update is closed even when apply throws; the
				// exception then reaches the catch below.
				item.BeginUpdate();
				try
				{
					apply(displayName);
				}
				finally
				{
					item.EndUpdate();
				}
				// An address is made by its first field and then looked up among the contact's
				// addresses, so it is written once the other changes are stored.
				workAddress.Apply(item.WorkAddress);
				homeAddress.Apply(item.HomeAddress);
			}
			catch (MailExceptions.OperationException ex)
			{
				MessageBox.Show(this, ex.Message, Resources.UI.Forms.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
				// Returning here leaves DialogResult unset and the window open, with the user's
				// input kept.
				return;
			}

			this.DialogResult = DialogResult.OK;
			Close();
		}

		private void apply(string displayName)
		{
			setText(item.Name.FirstName, textFirstName.Text, delegate(string value) { item.Name.FirstName = value; });
			setText(item.Name.LastName, textLastName.Text, delegate(string value) { item.Name.LastName = value; });
			setText(item.Name.DisplayName, displayName, delegate(string value) { item.Name.DisplayName = value; });
			setText(item.Organization, textOrganization.Text, delegate(string value) { item.Organization = value; });
			setText(item.Title, textTitle.Text, delegate(string value) { item.Title = value; });
			setText(item.Department, textDepartment.Text, delegate(string value) { item.Department = value; });
			setText(item.Comment, textNotes.Text, delegate(string value) { item.Comment = value; });

			// The purpose string is used only when the field is emptied; every e-mail entry with
			// that purpose is then removed, rather than the address being set to an empty string.
			setEmail("EMAIL_1", item.Email1Address, textEmail1.Text, delegate(string value) { item.Email1Address = value; });
			setEmail("EMAIL_2", item.Email2Address, textEmail2.Text, delegate(string value) { item.Email2Address = value; });
			setEmail("EMAIL_3", item.Email3Address, textEmail3.Text, delegate(string value) { item.Email3Address = value; });

			// Phones follow the same rule as e-mail addresses: an emptied field removes the
			// telephone entries with this purpose.
			setPhone("WORK_1", item.WorkPhone, textWorkPhone.Text, delegate(string value) { item.WorkPhone = value; });
			setPhone("HOME_1", item.HomePhone, textHomePhone.Text, delegate(string value) { item.HomePhone = value; });
			setPhone("CELL_1", item.MobilePhone, textMobilePhone.Text, delegate(string value) { item.MobilePhone = value; });
			setPhone("FAXWORK_1", item.FaxWork, textFax.Text, delegate(string value) { item.FaxWork = value; });

			// The web page is written only when the trimmed field is non-empty and differs;
			// emptying the field leaves the stored page as it was.
			if (textWebPage.Text.Trim() != item.WebPage && textWebPage.Text.Trim().Length > 0)
				item.WebPage = textWebPage.Text.Trim();

			// An unchecked box gives DateTime.MinValue, which the constructor reads back as no
			// birthday.
			DateTime birthday = checkBirthday.Checked ? dateBirthday.Value.Date : DateTime.MinValue;
			if (item.Birthday != birthday)
				item.Birthday = birthday;
		}

		private static void setText(string current, string value, Action<string> set)
		{
			// A null current value counts as empty. So current null with field "  " trims to ""
			// and writes nothing, and current "Bob" with field " Bob " writes nothing either.
			value = value.Trim();
			if ((current ?? String.Empty) != value)
				set(value);
		}

		private void setEmail(string purpose, string current, string value, Action<string> set)
		{
			value = value.Trim();
			// Unlike setText, null is not treated as empty here: a null current value with an
			// emptied field still goes on to removeWhere, which may find nothing to remove.
			if (value == current)
				return;
			if (value.Length == 0)
				removeWhere(item.Emails, delegate(IContactEmail email) { return email.Purpose == purpose; });
			else
				set(value);
		}

		private void setPhone(string purpose, string current, string value, Action<string> set)
		{
			value = value.Trim();
			if (value == current)
				return;
			if (value.Length == 0)
				removeWhere(item.Telephones, delegate(IContactTelephone phone) { return phone.Purpose == purpose; });
			else
				set(value);
		}

		private static void removeWhere<T>(ICollection<T> collection, Predicate<T> match)
		{
			// Matches are collected first and removed in a second loop, because the standard
			// collections do not allow changes while a foreach runs over them.
			List<T> found = new List<T>();
			foreach (T entry in collection)
			{
				if (match(entry))
					found.Add(entry);
			}
			foreach (T entry in found)
				collection.Remove(entry);
		}

		/// <summary>
		/// The fields of one postal address.
		/// </summary>
		private class AddressFields
		{
			public TextBox Street;
			public TextBox City;
			public TextBox Zip;
			public TextBox County;
			public TextBox Country;

			/// <summary>
			/// The reverse of Apply: each of the five parts is copied as is into its box.
			/// </summary>
			public void Load(IContactAddress address)
			{
				Street.Text = address.Street;
				City.Text = address.City;
				Zip.Text = address.Zip;
				County.Text = address.County;
				Country.Text = address.Country;
			}

			/// <summary>
			/// Only fields that changed are written; the address is made when the first field of
			/// it gets a value.
			/// </summary>
			public void Apply(IContactAddress address)
			{
				setText(address.Street, Street.Text, delegate(string value) { address.Street = value; });
				setText(address.City, City.Text, delegate(string value) { address.City = value; });
				setText(address.Zip, Zip.Text, delegate(string value) { address.Zip = value; });
				setText(address.County, County.Text, delegate(string value) { address.County = value; });
				setText(address.Country, Country.Text, delegate(string value) { address.Country = value; });
			}
		}

		#region Layout

		/// <summary>
		/// The label sits at x, three pixels lower so its text lines up with the box, and the box
		/// sits 100 pixels to the right. Only the box is returned; the label is not kept.
		/// </summary>
		private static TextBox addField(Control parent, string name, string label, int x, int y, int width)
		{
			Label caption = new Label();
			caption.AutoSize = true;
			caption.Location = new Point(x, y + 3);
			caption.Text = label;
			parent.Controls.Add(caption);

			TextBox box = new TextBox();
			box.Name = name;
			box.Location = new Point(x + 100, y);
			box.Size = new Size(width, 20);
			parent.Controls.Add(box);
			return box;
		}

		/// <summary>
		/// The name prefixes the box names, so "work" gives "workStreet", "workCity" and so on. The
		/// five rows are 26 pixels apart inside a 160-pixel group.
		/// </summary>
		private static AddressFields addAddress(Control parent, string name, string title, int y)
		{
			GroupBox group = new GroupBox();
			group.Text = title;
			group.Location = new Point(8, y);
			group.Size = new Size(492, 160);
			parent.Controls.Add(group);

			AddressFields fields = new AddressFields();
			fields.Street = addField(group, name + "Street", "Street:", 10, 22, 370);
			fields.City = addField(group, name + "City", "City:", 10, 48, 370);
			fields.Zip = addField(group, name + "Zip", "Postal code:", 10, 74, 120);
			fields.County = addField(group, name + "County", "State/county:", 10, 100, 370);
			fields.Country = addField(group, name + "Country", "Country:", 10, 126, 370);
			return fields;
		}

		/// <summary>
		/// Every control is built in code. addField and addAddress place the rows and return the
		/// boxes kept in the fields, which the constructors and apply then read and write.
		/// </summary>
		private void InitializeComponent()
		{
			this.tabs = new TabControl();
			TabPage pageGeneral = new TabPage("General");
			TabPage pageAddresses = new TabPage("Addresses");
			TabPage pageNotes = new TabPage("Notes");
			this.buttonSave = new Button();
			this.buttonCancel = new Button();
			this.SuspendLayout();

			this.tabs.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom;
			this.tabs.Location = new Point(12, 12);
			this.tabs.Size = new Size(516, 400);
			this.tabs.Name = "tabs";
			this.tabs.TabPages.Add(pageGeneral);
			this.tabs.TabPages.Add(pageAddresses);
			this.tabs.TabPages.Add(pageNotes);

			this.textFirstName = addField(pageGeneral, "textFirstName", Resources.UI_base.GivenName + ":", 8, 10, 140);
			this.textLastName = addField(pageGeneral, "textLastName", Resources.UI_base.Surname + ":", 258, 10, 140);
			this.textDisplayName = addField(pageGeneral, "textDisplayName", "Display as:", 8, 36, 390);
			this.textOrganization = addField(pageGeneral, "textOrganization", Resources.UI_base.Company + ":", 8, 68, 390);
			this.textTitle = addField(pageGeneral, "textTitle", Resources.UI_base.JobTitle + ":", 8, 94, 140);
			this.textDepartment = addField(pageGeneral, "textDepartment", Resources.UI_base.Department + ":", 258, 94, 140);
			this.textEmail1 = addField(pageGeneral, "textEmail1", Resources.UI_base.Email + ":", 8, 126, 390);
			this.textEmail2 = addField(pageGeneral, "textEmail2", Resources.UI_base.Email2 + ":", 8, 152, 390);
			this.textEmail3 = addField(pageGeneral, "textEmail3", Resources.UI_base.Email3 + ":", 8, 178, 390);
			this.textWorkPhone = addField(pageGeneral, "textWorkPhone", Resources.UI_base.WorkPhone + ":", 8, 210, 140);
			this.textHomePhone = addField(pageGeneral, "textHomePhone", Resources.UI_base.HomePhone + ":", 258, 210, 140);
			this.textMobilePhone = addField(pageGeneral, "textMobilePhone", Resources.UI_base.MobilePhone + ":", 8, 236, 140);
			this.textFax = addField(pageGeneral, "textFax", Resources.UI_base.Fax + ":", 258, 236, 140);
			this.textWebPage = addField(pageGeneral, "textWebPage", Resources.UI_base.WebPage + ":", 8, 268, 390);

			this.checkBirthday = new CheckBox();
			this.checkBirthday.AutoSize = true;
			this.checkBirthday.Location = new Point(8, 302);
			this.checkBirthday.Name = "checkBirthday";
			this.checkBirthday.Text = Resources.UI_base.Birthday + ":";
			this.checkBirthday.CheckedChanged += delegate { refreshEnabled(); };
			pageGeneral.Controls.Add(this.checkBirthday);

			this.dateBirthday = new DateTimePicker();
			this.dateBirthday.Format = DateTimePickerFormat.Short;
			this.dateBirthday.Location = new Point(108, 300);
			this.dateBirthday.Size = new Size(140, 20);
			this.dateBirthday.Name = "dateBirthday";
			pageGeneral.Controls.Add(this.dateBirthday);

			this.workAddress = addAddress(pageAddresses, "work", "Work", 8);
			this.homeAddress = addAddress(pageAddresses, "home", "Home", 176);

			this.textNotes = new TextBox();
			this.textNotes.AcceptsReturn = true;
			this.textNotes.Multiline = true;
			this.textNotes.ScrollBars = ScrollBars.Vertical;
			this.textNotes.Dock = DockStyle.Fill;
			this.textNotes.Name = "textNotes";
			pageNotes.Controls.Add(this.textNotes);

			this.buttonSave.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
			this.buttonSave.Location = new Point(372, 422);
			this.buttonSave.Size = new Size(75, 23);
			this.buttonSave.Name = "buttonSave";
			this.buttonSave.Text = "&Save";
			this.buttonSave.Click += buttonSave_Click;

			this.buttonCancel.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new Point(453, 422);
			this.buttonCancel.Size = new Size(75, 23);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.Click += delegate { Close(); };

			this.CancelButton = this.buttonCancel;
			this.ClientSize = new Size(540, 457);
			this.Controls.Add(this.tabs);
			this.Controls.Add(this.buttonSave);
			this.Controls.Add(this.buttonCancel);
			this.MinimumSize = new Size(556, 496);
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Name = "formContact";
			this.ResumeLayout(false);
		}

		#endregion
	}
}
