/*
 * Chooses where an account gets its credentials: its defaults, its binding account, or none.
 */
namespace MailClient.Accounts
{
    public enum CredentialsModelTypes
    {
        UseAccountDefaults,
        UseBindingAccount,
        Anonymous
    }
}
