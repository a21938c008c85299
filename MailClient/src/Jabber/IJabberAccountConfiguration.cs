/*
 * Jabber account settings: host, port, an SSL switch, and whether to show the import wizard after
 * connecting.
 */
namespace MailClient.Jabber {
    using MailClient.Accounts;

    public interface IJabberAccountConfiguration : IIMAccountConfiguration, IBindableAccountConfiguration, IAccountWithNotificationConfiguration {
        string Host { get; set; }
        int Port { get; set; }

        bool UseSSL { get; set; }

        bool ShowImportWizardWhenConnected { get; set; }
    }
}
