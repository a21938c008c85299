/*
 * Kind of item an attachment set belongs to: contact, event or task.
 */
namespace MailClient.Storage
{
    public enum AttachmentsItemType
    {
        Contact,
        Event,
        Task
    }
}
