using MailClient.Accounts;

namespace MailClient.UI.Mail
{
    /// <summary>
    /// The configuration of a mail account that names the signatures put under new messages,
    /// replies and forwards; null where none is chosen. SignatureList clears these when the
    /// signature they name is removed.
    /// </summary>
    public interface IMailAccountConfiguration : IAccountConfiguration
    {
        Signature SignatureForNew { get; set; }
        Signature SignatureForReplies { get; set; }
        Signature SignatureForForwards { get; set; }
    }
}
