/*
 * Dialog that stores one mail address as a new contact in a folder the user picks. The constructor
 * shows the address, puts its name in the editable name box and preselects the default contacts
 * folder of the default local account. OK checks that the selected folder is a contact folder,
 * builds the contact from the edited name and the address, adds it to the folder and then opens
 * the contact's own window. If no contact folder is selected, or adding fails, the dialog stays
 * open.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MailClient.Contact;
using MailClient.Mail;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Contact;
using MailClient.UI.Controls;

namespace MailClient.UI.Forms
{
	/// <summary>
	/// Adds a mail address to the contacts: the user picks the contact folder, the contact is
	/// stored there with the name and address, and its window opens for the other details.
	/// </summary>
	public class FormCreateContactInFolder : Form
	{
		private readonly MailAddress mailAddress;

		private Label labelAddress;
		private TextBox textName;
		private controlFolders folders;
		private Button buttonOk;
		private Button buttonCancel;

		public FormCreateContactInFolder(MailAddress mailAddress)
		{
			InitializeComponent();

			// Only the Address part is reused on OK; the stored name comes from the text box, so
			// the user can change it.
			this.mailAddress = mailAddress;
			labelAddress.Text = "Add " + mailAddress.Address + " as:";
			textName.Text = mailAddress.Name;
			folders.DefaultFolderType = FolderType.Contact;
			// Filtering by type would hide the contact folders of mail accounts (the tree counts
			// those as mail only), so every folder is shown and OK takes only a contact folder.
			folders.FilterFolderType = false;
			folders.ShowContextMenu = false;
			folders.AllowDragDrop = false;
			folders.HideSelection = false;
			folders.SelectedFolder = Accounts.AccountManager.Instance.DefaultLocalAccount.GetSpecialFolder(SpecialFolderType.DefaultContacts);
		}

		private void buttonOk_Click(object sender, EventArgs e)
		{
			Folder folder = folders.SelectedFolder;
			// The OK button has no DialogResult of its own, so setting None here keeps the modal
			// dialog open until a contact folder is picked.
			if (folder == null || (folder.Type & FolderType.Contact) == 0)
			{
				this.DialogResult = DialogResult.None;
				return;
			}

			ContactComposer composer = new ContactComposer(ContactType.Contact);
			string name = textName.Text.Trim();
			composer.Name.DisplayName = name;
			composer.Emails.Add(new MailClient.Contact.ContactEmail(new MailAddress(name, mailAddress.Address), "EMAIL_1", String.Empty, true));

			ContactItem item = new ContactItem(composer);
			try
			{
				folder.ContactItems.Add(item);
			}
			catch (MailExceptions.OperationException ex)
			{
				MessageBox.Show(this, ex.Message, Resources.UI.Forms.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
				this.DialogResult = DialogResult.None;
				return;
			}
			// The contact window opens while this dialog is still showing; the dialog closes once
			// this handler returns.
			this.DialogResult = DialogResult.OK;
			formContact.ShowContactForm(item);
		}

		private void InitializeComponent()
		{
			this.labelAddress = new Label();
			this.textName = new TextBox();
			this.folders = new controlFolders();
			this.buttonOk = new Button();
			this.buttonCancel = new Button();
			this.SuspendLayout();

			this.labelAddress.AutoEllipsis = true;
			this.labelAddress.Location = new Point(12, 12);
			this.labelAddress.Size = new Size(316, 18);
			this.labelAddress.Name = "labelAddress";

			this.textName.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
			this.textName.Location = new Point(12, 34);
			this.textName.Size = new Size(316, 20);
			this.textName.Name = "textName";

			this.folders.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom;
			this.folders.Location = new Point(12, 64);
			this.folders.Size = new Size(316, 250);
			this.folders.Name = "folders";

			this.buttonOk.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
			this.buttonOk.Location = new Point(172, 324);
			this.buttonOk.Size = new Size(75, 23);
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.Text = "OK";
			this.buttonOk.Click += buttonOk_Click;

			this.buttonCancel.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new Point(253, 324);
			this.buttonCancel.Size = new Size(75, 23);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Text = "Cancel";

			this.AcceptButton = this.buttonOk;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new Size(340, 359);
			this.Controls.Add(this.labelAddress);
			this.Controls.Add(this.textName);
			this.Controls.Add(this.folders);
			this.Controls.Add(this.buttonOk);
			this.Controls.Add(this.buttonCancel);
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Name = "FormCreateContactInFolder";
			this.Text = "Add to contacts";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
