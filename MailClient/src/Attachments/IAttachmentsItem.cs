/*
 * Marks an item as carrying attachments, exposed as an ICollection.
 */
using System.Collections.Generic;
using MailClient.Attachments;

namespace MailClient.Attachments
{
    public interface IAttachmentsItem
    {
        ICollection<IAttachment> Attachments { get; }
    }
}
