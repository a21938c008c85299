using System.ComponentModel;

namespace MailClient.Accounts
{
    /// <summary>
    /// The stored settings of an account; every change is raised as PropertyChanged.
    /// </summary>
    public interface IAccountConfiguration : INotifyPropertyChanged
    {
        string AccountName { get; set; }
        string Username { get; set; }
        string Password { get; set; }
        /// <summary>
        /// Whether the password is stored; when false the user is asked for it.
        /// </summary>
        bool PasswordIsSet { get; set; }
        bool Enabled { get; set; }
        /// <summary>
        /// The account's id in the profile, as a string; items and folders refer to their account
        /// by it.
        /// </summary>
        string ConfigurationUID { get; }
        /// <summary>
        /// The account created from this configuration.
        /// </summary>
        IAccount Account { get; }
    }
}
