using System.Collections.Generic;

namespace MailClient.Accounts
{
    /// <summary>
    /// An account that binds other accounts together and may supply their credentials.
    /// </summary>
    public interface IBindingAccount : IAccount
    {
        IEnumerable<IBindableAccount> Accounts { get; }
    }
}
