/*
 * Event data that carries a single IM account, fixed at construction.
 */
using System;

using MailClient.Accounts;

namespace MailClient.IM
{
    public class ConnectedForTheFirstTimeEventArgs : EventArgs
    {
        public readonly IIMAccount Account;

        public ConnectedForTheFirstTimeEventArgs(IIMAccount account)
        {
            this.Account = account;
        }
    }
}
