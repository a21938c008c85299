/*
 * Role of an address on a mail, numbered 1 to 6, so 0 names no member.
 */
namespace MailClient.Storage
{
    public enum MailAddressType
    {
        From = 1,
        Sender = 2,
        ReplyTo = 3,

        To = 4,
        Cc = 5,
        Bcc = 6
    }
}
