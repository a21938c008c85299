using System.Windows.Forms;
using MailClient.Storage.Application;
using MailClient.UI.Controls;

namespace MailClient.UI.Forms
{
	/// <summary>
	/// The folder tree of the main window, on the left: selecting a folder shows it.
	/// </summary>
	public partial class formMain
	{
		private controlFolders folders;

		partial void InitializeFolders()
		{
			folders = new controlFolders();
			folders.Name = "folders";
			folders.Dock = DockStyle.Fill;
			folders.ShowContextMenu = true;
			folders.AllowDragDrop = true;
			folders.SettingsKey = "LeftSpineFolders";
			folders.FolderSelect += folders_FolderSelect;
			splitMain.Panel1.Controls.Add(folders);
			splitMain.Panel1Collapsed = false;
		}

		partial void SelectInTree(Folder folder, ref bool selected)
		{
			folders.SelectedFolder = folder;
			selected = true;
		}

		private void folders_FolderSelect(object sender, FolderChangeEventArgs e)
		{
			showFolder(e.Folder);
		}
	}
}
