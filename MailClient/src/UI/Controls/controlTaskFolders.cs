using MailClient.Storage.Application;

namespace MailClient.UI.Controls
{
    /// <summary>
    /// The task folders of the accounts (the task section of the left spine): a folder tree that
    /// shows only folders of the task type.
    /// </summary>
    public class controlTaskFolders : controlFolders
    {
        public controlTaskFolders()
            : base()
        {
            menuItem_Context_NewItem.Text = MailClient.Resources.UI.Controls_base.NewTask;
            // The tree filters by the fields these base setters write (as controlContactFolders does).
            base.FilterFolderType = true;
            base.DefaultFolderType = FolderType.Task;
        }

        public override FolderType DefaultFolderType
        {
            get { return FolderType.Task; }
            set { /* ignore changes */ }
        }

        public override bool FilterFolderType
        {
            get { return true; }
            set { /* ignore changes */ }
        }
    }
}
