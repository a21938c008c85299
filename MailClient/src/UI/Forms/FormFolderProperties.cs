/*
 * Modal dialog for a folder's properties, opened through the static ShowDialog. The constructor
 * copies the folder's values into the controls and hides the controls that do not apply to this
 * kind of folder. OK writes back only the values of visible controls that differ from the folder's
 * current ones. If a write fails, the error is shown and the dialog stays open.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MailClient.Storage.Application;

namespace MailClient.UI.Forms
{
	/// <summary>
	/// The properties of a folder: its name (special folders keep theirs), the colour of its
	/// items, whether its items remind, and for folders of a synchronized account how much of a
	/// message is kept offline. OK writes what changed to the folder.
	/// </summary>
	public class FormFolderProperties : Form
	{
		/// <summary>
		/// The position of each name is its OfflineSynchronizationMode value, since the combo index
		/// is cast to and from that enum in both directions.
		/// </summary>
		private static readonly string[] offlineModeNames = { "Nothing", "Headers", "Whole messages", "Messages and attachments" };

		private readonly Folder folder;

		private Label labelName;
		private TextBox textName;
		private Label labelLocation;
		private Label labelColor;
		private Button buttonColor;
		private CheckBox checkReminders;
		private Label labelOffline;
		private ComboBox comboOffline;
		private Button buttonOk;
		private Button buttonCancel;

		private FormFolderProperties(Folder folder)
		{
			InitializeComponent();

			this.folder = folder;
			this.Text = folder.DisplayName + " - Properties";
			textName.Text = folder.Name;
			// Special folders keep their names: the box becomes read-only, and OK then skips the
			// name.
			textName.ReadOnly = folder.SpecialType != SpecialFolderType.Undefined;
			labelLocation.Text = "Location: " + folder.DisplayPath;

			// Colour is offered for event, task and contact folders; reminders only for event and
			// task folders.
			bool scheduleOrContacts = (folder.Type & (FolderType.Event | FolderType.Task | FolderType.Contact)) != 0;
			labelColor.Visible = buttonColor.Visible = scheduleOrContacts;
			buttonColor.BackColor = folder.Color;
			checkReminders.Visible = (folder.Type & (FolderType.Event | FolderType.Task)) != 0;
			checkReminders.Checked = folder.ProcessReminders;

			bool offline = folder.HasOfflineOptions;
			labelOffline.Visible = comboOffline.Visible = offline;
			// The names are always added, but a selection is made only when the folder has offline
			// options.
			comboOffline.Items.AddRange(offlineModeNames);
			if (offline)
				comboOffline.SelectedIndex = (int)folder.OfflineSynchronizationMode;
		}

		/// <summary>
		/// Shows the properties of the folder; returns how the dialog was closed.
		/// </summary>
		public static DialogResult ShowDialog(IWin32Window owner, Folder folder)
		{
			using (FormFolderProperties form = new FormFolderProperties(folder))
				return form.ShowDialog(owner);
		}

		private void buttonColor_Click(object sender, EventArgs e)
		{
			using (ColorDialog dialog = new ColorDialog())
			{
				dialog.Color = buttonColor.BackColor;
				if (dialog.ShowDialog(this) == DialogResult.OK)
					buttonColor.BackColor = dialog.Color;
			}
		}

		private void buttonOk_Click(object sender, EventArgs e)
		{
			string name = textName.Text.Trim();
			try
			{
				// A blank or unchanged name leaves the folder's name as it is.
				if (!textName.ReadOnly && name.Length > 0 && name != folder.Name)
					folder.Name = name;
				// The colours are compared by ARGB because Color equality also compares names, so
				// a named colour and an identical colour from the dialog would otherwise count as
				// changed.
				if (buttonColor.Visible && buttonColor.BackColor.ToArgb() != folder.Color.ToArgb())
					folder.Color = buttonColor.BackColor;
				if (checkReminders.Visible && checkReminders.Checked != folder.ProcessReminders)
					folder.ProcessReminders = checkReminders.Checked;
				if (comboOffline.Visible && comboOffline.SelectedIndex != (int)folder.OfflineSynchronizationMode)
					folder.OfflineSynchronizationMode = (OfflineSynchronizationMode)comboOffline.SelectedIndex;
				// If a later setter throws, the writes already made stay applied.
				this.DialogResult = DialogResult.OK;
			}
			catch (MailExceptions.OperationException ex)
			{
				MessageBox.Show(this, ex.Message, Resources.UI.Forms.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
				// None keeps the dialog open so the user can correct the input or cancel.
				this.DialogResult = DialogResult.None;
			}
		}

		private void InitializeComponent()
		{
			this.labelName = new Label();
			this.textName = new TextBox();
			this.labelLocation = new Label();
			this.labelColor = new Label();
			this.buttonColor = new Button();
			this.checkReminders = new CheckBox();
			this.labelOffline = new Label();
			this.comboOffline = new ComboBox();
			this.buttonOk = new Button();
			this.buttonCancel = new Button();
			this.SuspendLayout();

			this.labelName.AutoSize = true;
			this.labelName.Location = new Point(12, 15);
			this.labelName.Name = "labelName";
			this.labelName.Text = "&Name:";

			this.textName.Location = new Point(120, 12);
			this.textName.Size = new Size(228, 20);
			this.textName.Name = "textName";

			this.labelLocation.AutoEllipsis = true;
			this.labelLocation.Location = new Point(12, 40);
			this.labelLocation.Size = new Size(336, 18);
			this.labelLocation.Name = "labelLocation";

			this.labelColor.AutoSize = true;
			this.labelColor.Location = new Point(12, 69);
			this.labelColor.Name = "labelColor";
			this.labelColor.Text = "C&olour:";

			this.buttonColor.Location = new Point(120, 64);
			this.buttonColor.Size = new Size(48, 23);
			this.buttonColor.Name = "buttonColor";
			this.buttonColor.Click += buttonColor_Click;

			this.checkReminders.AutoSize = true;
			this.checkReminders.Location = new Point(12, 96);
			this.checkReminders.Name = "checkReminders";
			this.checkReminders.Text = "Show &reminders of the items in this folder";

			this.labelOffline.AutoSize = true;
			this.labelOffline.Location = new Point(12, 127);
			this.labelOffline.Name = "labelOffline";
			this.labelOffline.Text = "&Keep offline:";

			this.comboOffline.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboOffline.Location = new Point(120, 124);
			this.comboOffline.Size = new Size(228, 21);
			this.comboOffline.Name = "comboOffline";

			this.buttonOk.Location = new Point(192, 160);
			this.buttonOk.Size = new Size(75, 23);
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.Text = "OK";
			this.buttonOk.Click += buttonOk_Click;

			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new Point(273, 160);
			this.buttonCancel.Size = new Size(75, 23);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Text = "Cancel";

			this.AcceptButton = this.buttonOk;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new Size(360, 195);
			this.Controls.Add(this.labelName);
			this.Controls.Add(this.textName);
			this.Controls.Add(this.labelLocation);
			this.Controls.Add(this.labelColor);
			this.Controls.Add(this.buttonColor);
			this.Controls.Add(this.checkReminders);
			this.Controls.Add(this.labelOffline);
			this.Controls.Add(this.comboOffline);
			this.Controls.Add(this.buttonOk);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Name = "FormFolderProperties";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
