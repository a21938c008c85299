using MailClient.Storage.Application;

namespace MailClient.UI.Controls
{
    /// <summary>
    /// The calendars of the accounts (the calendar section of the left spine): a folder tree that
    /// shows only folders of the event type, each calendar with a check box that shows it.
    /// </summary>
    public class controlEventFolders : controlFolders
    {
        public controlEventFolders()
            : base()
        {
            menuItem_Context_NewFolder.Text = MailClient.Resources.UI.Controls_base.NewCalendar;
            menuItem_Context_NewItem.Text = MailClient.Resources.UI.Controls_base.NewEvent;
            // The tree filters by the fields these base setters write (as controlContactFolders does).
            base.FilterFolderType = true;
            base.DefaultFolderType = FolderType.Event;
        }

        public override FolderType DefaultFolderType
        {
            get { return FolderType.Event; }
            set { /* ignore changes */ }
        }

        public override bool FilterFolderType
        {
            get { return true; }
            set { /* ignore changes */ }
        }

        protected override void SpecializeFolderNode(FolderTreeNode folderNode)
        {
            // Show the check box only for calendars.
            folderNode.ShowCheckBox = (folderNode.Folder.Type & FolderType.Event) != 0;
            base.SpecializeFolderNode(folderNode);
        }
    }
}
