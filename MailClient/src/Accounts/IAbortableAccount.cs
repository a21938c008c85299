/*
 * Adds blocking and asynchronous abort calls to the internal account contract.
 */
using MailClient.Accounts;

namespace MailClient.Accounts
{
    internal interface IAbortableAccount : IAccount
    {
        void Abort();
        void AbortAsync();
    }
}
