/*
 * SMTP account settings of host, port and TLS mode, with change notices through
 * INotifyPropertyChanged.
 */
namespace MailClient.Smtp {
    using MailClient.Accounts;
    using System.ComponentModel;

    public interface ISmtpAccountConfiguration : IBindableAccountConfiguration, INotifyPropertyChanged {
        string Host { get; set; }
        int Port { get; set; }
        TlsType SSL { get; set; }
    }
}
