/*
 * Marks an attachment as stored locally or held as a reference.
 */
namespace MailClient.Attachments
{
    public enum AttachmentType
    {
        Local,
        Reference
    }
}
