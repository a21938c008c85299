/*
 * Attachment contract: its kind, editable file name and description, size, content stream,
 * reference URI and owning item.
 */
using MailClient.Attachments;
using System.IO;

namespace MailClient.Attachments
{
   public interface IAttachment
    {
        AttachmentType AttachmentType { get; }
        string Filename { get; set; }
        string Description { get; set; }
        long Size { get; }
        Stream ContentStream { get; }
        string ReferenceUri { get; }
        IAttachmentsItem ParentItem { get; }
    }
}
