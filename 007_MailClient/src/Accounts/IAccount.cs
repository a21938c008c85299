namespace MailClient.Accounts
{
    /// <summary>
    /// An account of any kind: its configuration, loading, and going on- and offline.
    /// </summary>
    public interface IAccount
    {
        IAccountConfiguration Configuration { get; }
        void Load();
        void GoOnline();
        void GoOffline();
    }
}
