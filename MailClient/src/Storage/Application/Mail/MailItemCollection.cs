using System.Collections.Generic;
using MailClient.Accounts;
using MailClient.Categories;
using MailClient.Mail;
using MailClient.Storage.Application.Categories;
using MailClient.Storage.Data;

namespace MailClient.Storage.Application.Mail
{
    /// <summary>
    /// Message list backed by the mail repository. Messages can be moved to the trash of their
    /// account, marked as read, and looked up by category; the addresses of all messages can be
    /// searched by display name.
    /// </summary>
    public class MailItemCollection : ItemCollection<MailItem, IMailRepositoryItem>, ICategoriesItemCollection
    {
        internal MailItemCollection(Folder folder) :
            base(folder, FolderType.Mail, RepositoryFactory.MailRepository)
        {
        }

        protected internal override MailItem CreateItemObject(IMailRepositoryItem storageItem)
        {
            return new MailItem(Folder.GetFolderObjectByOid(storageItem.FolderId), storageItem);
        }

        /// <summary>
        /// Moves a message to the trash folder of its account; a message already there is removed.
        /// </summary>
        public void MoveToTrash(MailItem item)
        {
            MoveToTrashRange(new MailItem[] { item });
        }

        /// <summary>
        /// Moves messages to the trash folders of their accounts. Messages already in their trash,
        /// or whose account has no trash, are removed instead.
        /// </summary>
        public void MoveToTrashRange(IEnumerable<MailItem> items)
        {
            List<MailItem> itemsToRemove = new List<MailItem>();
            Dictionary<Folder, List<MailItem>> itemsToMove = new Dictionary<Folder, List<MailItem>>();

            foreach (MailItem item in items)
            {
                Folder trash = GetTrashFolder(item.Folder);

                // The same whole-segment prefix test as Folder.MoveToTrash: the trash itself and
                // its subfolders count as inside the trash.
                if (trash == null || (item.Folder.Path + item.Folder.Delimiter).StartsWith(trash.Path + trash.Delimiter))
                {
                    itemsToRemove.Add(item);
                }
                else
                {
                    List<MailItem> list;
                    if (!itemsToMove.TryGetValue(trash, out list))
                        itemsToMove.Add(trash, list = new List<MailItem>());
                    list.Add(item);
                }
            }

            if (itemsToRemove.Count > 0)
                RemoveRange(itemsToRemove);

            foreach (KeyValuePair<Folder, List<MailItem>> pair in itemsToMove)
                MoveRange(pair.Value, pair.Key);
        }

        /// <summary>
        /// The trash folder of the account the folder belongs to, falling back to the default
        /// mail account like <see cref="Folder.MoveToTrash"/>.
        /// </summary>
        private static Folder GetTrashFolder(Folder folder)
        {
            Folder accountFolder = folder.AccountFolder;
            IAccountWithFolder account = (accountFolder == null ? null : accountFolder.Account as IAccountWithFolder) ?? AccountManager.Instance.FallbackMailAccount;
            return account == null ? null : account.GetSpecialFolder(SpecialFolderType.Trash);
        }

        /// <summary>
        /// Marks the messages as read.
        /// </summary>
        public void MarkAsRead(IEnumerable<MailItem> items)
        {
            // The items are collected first, because a filtered collection no longer yields a
            // message once it is read.
            foreach (MailItem item in new List<MailItem>(items))
                item.IsUnread = false;
        }

        /// <summary>
        /// Returns the addresses, in any stored message, that have exactly this display name.
        /// </summary>
        public IEnumerable<MailAddress> FindMailAddressesByDisplayName(string displayName)
        {
            return ((IMailRepository)itemRepository).FindAddressesByDisplayName(displayName);
        }

        #region ICategoriesItemCollection Members

        public IEnumerable<ICategoriesItem> FindItemsByCategory(CategoryItem category)
        {
            IMailRepository repository = itemRepository as IMailRepository;
            foreach (IMailRepositoryItem item in repository.FindMailsByCategories(category.DataObject))
            {
                yield return CreateItemObject(item);
            }
        }

        #endregion ICategoriesItemCollection Members
    }
}
