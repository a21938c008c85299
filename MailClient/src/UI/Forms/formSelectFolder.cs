using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using MailClient.Storage;
using MailClient.Storage.Application;

namespace MailClient.UI.Forms
{
	/// <summary>
	/// Picks a folder of one kind of items from the folder tree: one folder (SelectedFolder), or
	/// with check boxes any number of them (CheckedFolders), checking a folder checking its
	/// subfolders when asked. The tree holds the folders of that kind and the folders above them;
	/// only folders of that kind can be chosen. The dialog may be shown again; it keeps its
	/// choice.
	/// </summary>
	public class formSelectFolder : Form
	{
		private readonly FolderType folderType;
		private readonly bool checkSubfolders;
		private bool checking;
		/// <summary>
		/// The folder of the node last selected; kept apart from the tree, which forgets its
		/// selection when the dialog closes.
		/// </summary>
		private Folder selectedFolder;

		private TreeView treeView;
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

			this.folderType = folderType;
			this.checkSubfolders = checkSubfolders;
			treeView.CheckBoxes = showCheckBoxes;
			buttonNewFolder.Visible = !showCheckBoxes;

			treeView.BeginUpdate();
			foreach (Folder folder in Folder.TopFolder.Subfolders)
				addNode(treeView.Nodes, folder);
			treeView.EndUpdate();

			if (selectedFolder != null)
				select(selectedFolder);
		}

		/// <summary>
		/// The folder selected in the tree, if it holds the kind of items asked for; else null.
		/// </summary>
		public Folder SelectedFolder
		{
			get
			{
				return selectedFolder != null && isChoosable(selectedFolder) ? selectedFolder : null;
			}
		}

		/// <summary>
		/// The checked folders of the kind asked for.
		/// </summary>
		public IEnumerable<Folder> CheckedFolders
		{
			get
			{
				List<Folder> folders = new List<Folder>();
				collectChecked(treeView.Nodes, folders);
				return folders;
			}
		}

		private bool isChoosable(Folder folder)
		{
			return (folder.Type & folderType) != 0;
		}

		/// <summary>
		/// Adds the node of the folder, and of its subfolders, if the folder or one below it holds
		/// the kind of items asked for.
		/// </summary>
		private TreeNode addNode(TreeNodeCollection nodes, Folder folder)
		{
			// Folders the program keeps for itself are not shown, as in the folder tree.
			if ((folder.dataObject.Flags & FolderFlags.Internal) != 0)
				return null;

			TreeNode node = new TreeNode(folder.DisplayName);
			node.Tag = folder;
			foreach (Folder subfolder in folder.Subfolders)
				addNode(node.Nodes, subfolder);

			if (!isChoosable(folder) && node.Nodes.Count == 0)
				return null;
			if (!isChoosable(folder))
				node.ForeColor = SystemColors.GrayText;
			nodes.Add(node);
			return node;
		}

		private TreeNode findNode(TreeNodeCollection nodes, Folder folder)
		{
			foreach (TreeNode node in nodes)
			{
				if (folder.Equals(node.Tag))
					return node;
				TreeNode found = findNode(node.Nodes, folder);
				if (found != null)
					return found;
			}
			return null;
		}

		private void select(Folder folder)
		{
			TreeNode node = findNode(treeView.Nodes, folder);
			if (node != null)
			{
				treeView.SelectedNode = node;
				node.EnsureVisible();
				this.selectedFolder = folder;
			}
		}

		private void collectChecked(TreeNodeCollection nodes, List<Folder> folders)
		{
			foreach (TreeNode node in nodes)
			{
				if (node.Checked && isChoosable((Folder)node.Tag))
					folders.Add((Folder)node.Tag);
				collectChecked(node.Nodes, folders);
			}
		}

		private void treeView_AfterCheck(object sender, TreeViewEventArgs e)
		{
			if (!checkSubfolders || checking)
				return;
			checking = true;
			try
			{
				checkAll(e.Node.Nodes, e.Node.Checked);
			}
			finally
			{
				checking = false;
			}
		}

		private static void checkAll(TreeNodeCollection nodes, bool check)
		{
			foreach (TreeNode node in nodes)
			{
				node.Checked = check;
				checkAll(node.Nodes, check);
			}
		}

		private void buttonNewFolder_Click(object sender, EventArgs e)
		{
			TreeNode parentNode = treeView.SelectedNode;
			if (parentNode == null)
				return;
			Folder created = formNewFolder.Show(this, (Folder)parentNode.Tag, folderType);
			if (created != null)
			{
				TreeNode node = addNode(parentNode.Nodes, created);
				if (node != null)
					treeView.SelectedNode = node;
			}
		}

		private void treeView_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
		{
			if (!treeView.CheckBoxes && SelectedFolder != null)
			{
				this.DialogResult = DialogResult.OK;
				Close();
			}
		}

		private void InitializeComponent()
		{
			this.treeView = new TreeView();
			this.buttonNewFolder = new Button();
			this.buttonOk = new Button();
			this.buttonCancel = new Button();
			this.SuspendLayout();

			this.treeView.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom;
			this.treeView.HideSelection = false;
			this.treeView.Location = new Point(12, 12);
			this.treeView.Size = new Size(316, 330);
			this.treeView.Name = "treeView";
			this.treeView.AfterCheck += treeView_AfterCheck;
			this.treeView.AfterSelect += delegate(object sender, TreeViewEventArgs e) { selectedFolder = (Folder)e.Node.Tag; };
			this.treeView.NodeMouseDoubleClick += treeView_NodeMouseDoubleClick;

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
			this.Controls.Add(this.treeView);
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
