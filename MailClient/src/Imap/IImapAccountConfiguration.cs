/*
 * IMAP account settings: server host, port and TLS mode, plus folder paths for sent, draft, trash
 * and spam mail.
 */
namespace MailClient.Imap {
    using MailClient.Accounts;

    public interface IImapAccountConfiguration : IBindableAccountConfiguration, IAccountWithNotificationConfiguration {
        string Host { get; set; }
        int Port { get; set; }
        TlsType SSL { get; set; }

        string SentPath { get; set; }
        string DraftsPath { get; set; }
        string TrashPath { get; set; }
        string SpamPath { get; set; }
    }
}
