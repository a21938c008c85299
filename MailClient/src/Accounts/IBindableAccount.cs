/*
 * Lets an account be attached to a binding account through a settable property.
 */
namespace MailClient.Accounts
{
    public interface IBindableAccount : IAccount
    {
        IBindingAccount BindingAccount { get; set; }
    }
}
