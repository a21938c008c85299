using System;
using System.Drawing;
using System.Windows.Forms;
using MailClient.Storage.Application;

namespace MailClient.UI.Forms
{
	/// <summary>
	/// Asks for the name and the kind of items of a new folder and creates it in the parent
	/// folder.
	/// </summary>
	public class formNewFolder : Form
	{
		/// <summary>
		/// The kinds of folder offered, in the order of the list.
		/// </summary>
		private static readonly FolderType[] folderTypes = { FolderType.Mail, FolderType.Event, FolderType.Task, FolderType.Contact };
		private static readonly string[] folderTypeNames = { "Mail", "Calendar", "Tasks", "Contacts" };

		private readonly Folder parentFolder;
		private Folder createdFolder;

		private Label labelName;
		private TextBox textName;
		private Label labelType;
		private ComboBox comboType;
		private Label labelParent;
		private Button buttonOk;
		private Button buttonCancel;

		private formNewFolder(Folder parentFolder, FolderType folderType)
		{
			InitializeComponent();

			this.parentFolder = parentFolder;
			labelParent.Text = "In: " + (parentFolder.DisplayPath ?? parentFolder.DisplayName);

			comboType.Items.AddRange(folderTypeNames);
			int index = Array.FindIndex(folderTypes, delegate(FolderType type) { return (folderType & type) != 0; });
			comboType.SelectedIndex = index < 0 ? 0 : index;
		}

		/// <summary>
		/// The folder made on OK, null before.
		/// </summary>
		public Folder CreatedFolder
		{
			get { return createdFolder; }
		}

		/// <summary>
		/// Asks for a new folder in the parent folder, of the parent's kind of items; returns the
		/// folder made, or null when the dialog was cancelled.
		/// </summary>
		public static Folder Show(IWin32Window owner, Folder parentFolder)
		{
			return Show(owner, parentFolder, parentFolder.Type);
		}

		/// <summary>
		/// Asks for a new folder in the parent folder with the kind of items preset; returns the
		/// folder made, or null when the dialog was cancelled.
		/// </summary>
		public static Folder Show(IWin32Window owner, Folder parentFolder, FolderType folderType)
		{
			using (formNewFolder form = new formNewFolder(parentFolder, folderType))
			{
				form.ShowDialog(owner);
				return form.CreatedFolder;
			}
		}

		private void buttonOk_Click(object sender, EventArgs e)
		{
			string name = textName.Text.Trim();
			if (name.Length == 0)
			{
				this.DialogResult = DialogResult.None;
				textName.Focus();
				return;
			}

			try
			{
				createdFolder = parentFolder.CreateFolder(new Folder(folderTypes[comboType.SelectedIndex], name));
				this.DialogResult = DialogResult.OK;
			}
			catch (MailExceptions.OperationException ex)
			{
				MessageBox.Show(this, ex.Message, Resources.UI.Forms.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
				this.DialogResult = DialogResult.None;
			}
		}

		private void InitializeComponent()
		{
			this.labelName = new Label();
			this.textName = new TextBox();
			this.labelType = new Label();
			this.comboType = new ComboBox();
			this.labelParent = new Label();
			this.buttonOk = new Button();
			this.buttonCancel = new Button();
			this.SuspendLayout();

			this.labelName.AutoSize = true;
			this.labelName.Location = new Point(12, 15);
			this.labelName.Name = "labelName";
			this.labelName.Text = "&Name:";

			this.textName.Location = new Point(100, 12);
			this.textName.Size = new Size(228, 20);
			this.textName.Name = "textName";

			this.labelType.AutoSize = true;
			this.labelType.Location = new Point(12, 43);
			this.labelType.Name = "labelType";
			this.labelType.Text = "&Contains:";

			this.comboType.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboType.Location = new Point(100, 40);
			this.comboType.Size = new Size(228, 21);
			this.comboType.Name = "comboType";

			this.labelParent.AutoEllipsis = true;
			this.labelParent.Location = new Point(12, 70);
			this.labelParent.Size = new Size(316, 18);
			this.labelParent.Name = "labelParent";

			this.buttonOk.Location = new Point(172, 96);
			this.buttonOk.Size = new Size(75, 23);
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.Text = "OK";
			this.buttonOk.Click += buttonOk_Click;

			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new Point(253, 96);
			this.buttonCancel.Size = new Size(75, 23);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Text = "Cancel";

			this.AcceptButton = this.buttonOk;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new Size(340, 131);
			this.Controls.Add(this.labelName);
			this.Controls.Add(this.textName);
			this.Controls.Add(this.labelType);
			this.Controls.Add(this.comboType);
			this.Controls.Add(this.labelParent);
			this.Controls.Add(this.buttonOk);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Name = "formNewFolder";
			this.Text = "New folder";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
