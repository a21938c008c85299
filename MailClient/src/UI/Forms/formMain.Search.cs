using System.Windows.Forms;
using MailClient.Storage.Application;
using MailClient.Storage.Query;

namespace MailClient.UI.Forms
{
	/// <summary>
	/// Searching from the main window: the messages of a folder that match what formSearch asks
	/// for are shown in the message list.
	/// </summary>
	public partial class formMain
	{
		partial void InitializeSearch()
		{
			ToolStripMenuItem item = new ToolStripMenuItem(Resources.UI.Forms.Search + "...", null, delegate { Search(); }) { ShortcutKeys = Keys.Control | Keys.E };
			item.Name = "menuItem_Search";
			((ToolStripMenuItem)menuStrip.Items["menuItem_Tools"]).DropDownItems.Insert(1, item);
			toolStrip.Items.Add(new ToolStripButton(Resources.UI.Forms.Search, null, delegate { Search(); }));
		}

		/// <summary>
		/// Asks what to search for and shows the matching messages of the first folder chosen, else
		/// of the folder shown.
		/// </summary>
		public void Search()
		{
			using (formSearch form = new formSearch())
			{
				if (form.ShowDialog(this) != DialogResult.OK)
					return;

				QueryDefinition query;
				Folder folder = SelectedFolder;
				if (form.SearchType == formSearch.SearchTypeEnum.Simple)
				{
					query = new QueryDefinition(new BooleanQuery(false, new QueryCondition[]
					{
						new FieldQuery("subject", form.SearchString, FieldQuery.QueryMatchType.Contains),
						new FieldQuery("body", form.SearchString)
					}));
				}
				else
				{
					query = form.AdvancedQuery;
					foreach (Folder chosen in form.Folders)
					{
						folder = chosen;
						break;
					}
				}
				if (query == null || folder == null || (folder.Type & FolderType.Mail) == 0)
					return;

				mails.Folder = folder.CreateFilteredFolder(query);
				ShowMessage(null);
				showPane(splitMail);
			}
		}
	}
}
