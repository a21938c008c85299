/*
 * Account configuration that raises property-change notifications and stores which credentials
 * model applies.
 */
using System.ComponentModel;

namespace MailClient.Accounts
{
    public interface IBindableAccountConfiguration : IAccountConfiguration, INotifyPropertyChanged
    {
        CredentialsModelTypes AccountCredentialsModel { get; set; }
    }
}
