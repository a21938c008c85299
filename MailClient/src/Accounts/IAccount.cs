namespace MailClient.Accounts
{
    /// <summary>
    /// An account of any kind: its configuration, loading, and going on- and offline.
    /// </summary>
    public interface IAccount
    {
        IAccountConfiguration Configuration { get; }
        void Load();
        /// <summary>
        /// Called when the account is taken out of use; a deleted account also drops what it
        /// stored locally.
        /// </summary>
        void Unload();
        void GoOnline();
        void GoOffline();
        /// <summary>
        /// Account type as shown to the user, e.g. "POP3" or "IMAP".
        /// </summary>
        string ReadableAccountType { get; }
        OptionsControl CreateOptionsControl();
        /// <summary>
        /// Whether the account takes part in operations; a bound account also needs its binding
        /// account enabled.
        /// </summary>
        bool Enabled { get; }
    }
}
