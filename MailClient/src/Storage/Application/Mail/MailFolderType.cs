/*
 * Roles a mail folder can have, with Undefined as the last value.
 */
namespace MailClient.Storage.Application.Mail
{
    public enum MailFolderType : int
    {
        Inbox = 0,
        Outbox = 1,
        Sent = 2,
        Deleted = 3,
        Draft = 4,
        Spam = 5,
        Undefined = 6
    }
}
