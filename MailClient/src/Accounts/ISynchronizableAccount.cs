/*
 * Account with folders that hands out a folder synchronizer and, for each folder type, an item
 * synchronizer typed by item.
 */
using MailClient.Storage.Application;
using MailClient.Storage.Synchronization;

namespace MailClient.Accounts
{
    public interface ISynchronizableAccount : IAccountWithFolder, IAccount
    {
        IFolderSynchronizer GetFolderSynchronizer();
        IItemSynchronizer<T> GetItemSynchronizer<T>(FolderType resourceType);
    }
}
