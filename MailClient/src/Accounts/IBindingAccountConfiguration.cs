/*
 * Configuration for an account that other accounts bind to. It holds a set of bindable accounts,
 * adds and removes them, and raises AccountsChanged so listeners can react.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MailClient.Accounts
{
    public interface IBindingAccountConfiguration : IAccountConfiguration, INotifyPropertyChanged
    {
        event EventHandler<EventArgs> AccountsChanged;
        IEnumerable<IBindableAccount> Accounts { get; }
        void AddAccount(IBindableAccount account);
        bool RemoveAccount(IBindableAccount account);
    }
}
