/*
 * Category of a mail message: Undefined at 0, then received, sent, outbox, deleted, draft and
 * receipt.
 */
namespace MailClient.Storage
{
    public enum MailType
    {
        Undefined,
        Received,
        Sent,
        Outbox,
        Deleted,
        Draft,
        Receipt
    }
}
