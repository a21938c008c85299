using MailClient.Storage.Application;

namespace MailClient.UI.Controls
{
    /// <summary>
    /// The mail folders of the accounts (the mail section of the left spine): a folder tree that
    /// shows only folders of the mail type, with "New mail" as the context menu's new item.
    /// </summary>
    public class controlMailFolders : controlFolders
    {
        public controlMailFolders()
            : base()
        {
            menuItem_Context_NewItem.Text = MailClient.Resources.UI.Controls_base.NewMail;
            // The tree filters by the fields these base setters write (as controlContactFolders does).
            base.FilterFolderType = true;
            base.DefaultFolderType = FolderType.Mail;
        }

        public override FolderType DefaultFolderType
        {
            get { return FolderType.Mail; }
            set { /* ignore changes */ }
        }

        public override bool FilterFolderType
        {
            get { return true; }
            set { /* ignore changes */ }
        }
    }
}
