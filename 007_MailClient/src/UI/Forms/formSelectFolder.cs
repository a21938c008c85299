using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using MailClient.Storage.Application;
using MailClient.UI.Controls;

namespace MailClient.UI.Forms
{
	/// <summary>
	/// Picks a folder of one kind of items from the folder tree: one folder (SelectedFolder), or
	/// with check boxes any number of them (CheckedFolders), checking a folder checking its
	/// subfolders when asked. The dialog may be shown again; the tree keeps its state.
	/// </summary>
	public class formSelectFolder : Form
	{
		private controlFolders folders;
		private Button buttonNewFolder;
		private Button buttonOk;
		private Button buttonCancel;

		/// <param name="selectedFolder">The folder selected at first, or null.</param>
		/// <param name="folderType">Only folders holding this kind of items are offered.</param>
		/// <param name="showCheckBoxes">Whether folders are checked (CheckedFolders) rather than
		/// selected.</param>
		/// <param name="checkSubfolders">Whether checking a folder checks its subfolders.</param>
		public formSelectFolder(Folder selectedFolder, FolderType folderType, bool showCheckBoxes, bool checkSubfolders)
		{
			InitializeComponent();

			folders.DefaultFolderType = folderType;
			folders.FilterFolderType = true;
			folders.ShowCheckboxes = showCheckBoxes;
			folders.CheckSubfolders = checkSubfolders;
			folders.ShowContextMenu = false;
			folders.AllowDragDrop = false;
			folders.HideSelection = false;
			if (selectedFolder != null)
				folders.SelectedFolder = selectedFolder;
			buttonNewFolder.Visible = !showCheckBoxes;
		}

		/// <summary>
		/// The folder selected in the tree, or null.
		/// </summary>
		public Folder SelectedFolder
		{
			get { return folders.SelectedFolder; }
		}

		/// <summary>
		/// The folders checked in the tree.
		/// </summary>
		public IEnumerable<Folder> CheckedFolders
		{
			get { return folders.CheckedFolders; }
		}

		private void buttonNewFolder_Click(object sender, EventArgs e)
		{
			Folder parent = folders.SelectedFolder;
			if (parent == null)
				return;
			Folder created = formNewFolder.Show(this, parent, folders.DefaultFolderType);
			if (created != null)
				folders.SelectedFolder = created;
		}

		private void InitializeComponent()
		{
			this.folders = new controlFolders();
			this.buttonNewFolder = new Button();
			this.buttonOk = new Button();
			this.buttonCancel = new Button();
			this.SuspendLayout();

			this.folders.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom;
			this.folders.Location = new Point(12, 12);
			this.folders.Size = new Size(316, 330);
			this.folders.Name = "folders";

			this.buttonNewFolder.Anchor = AnchorStyles.Left | AnchorStyles.Bottom;
			this.buttonNewFolder.Location = new Point(12, 354);
			this.buttonNewFolder.Size = new Size(90, 23);
			this.buttonNewFolder.Name = "buttonNewFolder";
			this.buttonNewFolder.Text = "&New folder...";
			this.buttonNewFolder.Click += buttonNewFolder_Click;

			this.buttonOk.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
			this.buttonOk.DialogResult = DialogResult.OK;
			this.buttonOk.Location = new Point(172, 354);
			this.buttonOk.Size = new Size(75, 23);
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.Text = "OK";

			this.buttonCancel.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new Point(253, 354);
			this.buttonCancel.Size = new Size(75, 23);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Text = "Cancel";

			this.AcceptButton = this.buttonOk;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new Size(340, 389);
			this.Controls.Add(this.folders);
			this.Controls.Add(this.buttonNewFolder);
			this.Controls.Add(this.buttonOk);
			this.Controls.Add(this.buttonCancel);
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Name = "formSelectFolder";
			this.Text = "Select folder";
			this.ResumeLayout(false);
		}
	}
}
