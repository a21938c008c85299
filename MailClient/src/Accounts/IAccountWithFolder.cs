using MailClient.Storage.Application;

namespace MailClient.Accounts
{
    /// <summary>
    /// An account that keeps its items in a folder tree of its own, with special folders (Inbox,
    /// Sent, ...) in it.
    /// </summary>
    public interface IAccountWithFolder : IAccount
    {
        event SpecialFolderPathChanged SpecialFolderPathChanged;
        Folder AccountFolder { get; }
        FolderType AllowedFolderTypes { get; }
        /// <summary>
        /// Returns the local path of the special folder, or null if the account has none of that
        /// type.
        /// </summary>
        string GetSpecialFolderPath(SpecialFolderType type);
        /// <summary>
        /// Returns the special folder, creating it if needed, or null if the account has none of
        /// that type.
        /// </summary>
        Folder GetSpecialFolder(SpecialFolderType type);
        SpecialFolderType GetSpecialFolderType(Folder folder);
    }
}
