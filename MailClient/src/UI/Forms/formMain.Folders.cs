using System.Windows.Forms;
using MailClient.Storage.Application;
using MailClient.UI.Controls;
using MailClient.UI.Controls.ToolStripControls;

namespace MailClient.UI.Forms
{
	/// <summary>
	/// The left spine of the main window: its sections (mail, calendar, tasks, contacts) each hold
	/// the folder tree of their kind; selecting a folder shows it, and opening a section shows its
	/// kind of item as the Go menu does.
	/// </summary>
	public partial class formMain
	{
		private LeftSpine leftSpine;

		/// <summary>
		/// The folder trees of the spine's sections, in the order of the sections and of
		/// DisplayItemType (Mail, Event, Task, Contact).
		/// </summary>
		private controlFolders[] spineFolders;

		partial void InitializeFolders()
		{
			leftSpine = new LeftSpine();
			leftSpine.Name = "leftSpine";
			leftSpine.Dock = DockStyle.Fill;
			spineFolders = new controlFolders[] { leftSpine.ControlMailFolders, leftSpine.ControlEventFolders, leftSpine.ControlTaskFolders, leftSpine.ControlContactFolders };
			ToolStrip sections = (ToolStrip)leftSpine.Controls[0];
			for (int i = 0; i < spineFolders.Length; i++)
			{
				spineFolders[i].AllowDragDrop = true;
				spineFolders[i].FolderSelect += folders_FolderSelect;
				ToolStripExpandableButton section = (ToolStripExpandableButton)sections.Items[i];
				DisplayItemType type = (DisplayItemType)i;
				section.Click += delegate
				{
					if (section.Expanded)
						ActivateFolders(type, true);
				};
			}
			splitMain.Panel1.Controls.Add(leftSpine);
			splitMain.Panel1Collapsed = false;
		}

		/// <summary>
		/// Opens the section of the kind, as a click on its closed header does. Setting Expanded
		/// raises no Click, so this does not call ActivateFolders again.
		/// </summary>
		partial void OpenSpineSection(DisplayItemType type)
		{
			ToolStripExpandableButton section = (ToolStripExpandableButton)((ToolStrip)leftSpine.Controls[0]).Items[(int)type];
			if (!section.Expanded)
				section.Expanded = true;
		}

		/// <summary>
		/// Selects the folder in the tree of its kind; a folder that tree already has selected, or
		/// of no kind, is not selected again. No folder clears the trees' selection.
		/// </summary>
		partial void SelectInTree(Folder folder, ref bool selected)
		{
			foreach (controlFolders folders in spineFolders)
			{
				if (folder == null)
					folders.SelectedFolder = null;
				else if ((folder.Type & folders.DefaultFolderType) != 0 && !folder.Equals(folders.SelectedFolder))
				{
					folders.SelectedFolder = folder;
					selected = true;
				}
			}
		}

		/// <summary>
		/// The other sections let go of their folder, so that selecting it there again shows it.
		/// </summary>
		private void folders_FolderSelect(object sender, FolderChangeEventArgs e)
		{
			foreach (controlFolders folders in spineFolders)
			{
				if (e.Folder != null && folders != sender)
					folders.SelectedFolder = null;
			}
			showFolder(e.Folder);
		}
	}
}
