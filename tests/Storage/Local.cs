using MailClient.Accounts;
using MailClient.Storage.Application;

namespace MailClient.Tests.Storage
{
    /// <summary>
    /// The local folders: the folder tree of the profile's "Local" account.
    /// </summary>
    internal static class Local
    {
        public static MailAccount Account
        {
            get { return AccountManager.Instance.DefaultLocalAccount; }
        }

        public static Folder Root
        {
            get { return Account.AccountFolder; }
        }

        /// <summary>
        /// The folder at a path below the local root, or null.
        /// </summary>
        public static Folder Get(string path)
        {
            return Folder.GetFolder(Root.Path + Root.Delimiter + path);
        }
    }
}
