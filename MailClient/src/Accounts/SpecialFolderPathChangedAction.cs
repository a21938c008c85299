/*
 * Handler signature reporting that an account's special folder path changed, with both paths.
 */
namespace MailClient.Accounts
{
    using MailClient.Storage.Application;

    public delegate void SpecialFolderPathChanged(IAccount account, SpecialFolderType type, string oldPath, string newPath);
}
