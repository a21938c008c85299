/*
 * Extends the attachment collection for schedule items. Attachments of the item referenced by
 * parentItem.parentItem are listed first, followed by the item's own stored attachments. The
 * item's own part is skipped when it has no DataObject. Count adds the two parts the same way.
 */
using System.Collections.Generic;
using MailClient.Storage.Application.Attachment;
using MailClient.Data;
using MailClient.Storage.Data;
using MailClient.Attachments;
using MailClient.Storage.Query;

namespace MailClient.Storage.Application.Schedule
{
    public class ScheduleAttachmentItemCollection<TItem> : AttachmentItemCollection<TItem, IScheduleRepositoryItem> where TItem : ScheduleItem<TItem>, IAttachmentsItem, new()
    {
        public ScheduleAttachmentItemCollection(TItem parentItem)
            : base(parentItem)
        {
            
        }
        public override int Count
        {
            get
            {
                // For example, a parent schedule item with 2 attachments and an item with 3 stored
                // attachments gives 5; without a DataObject only the parent's 2 are counted.
                return (parentItem.parentItem != null ? ((ScheduleItem<TItem>)parentItem.parentItem).Attachments.Count : 0) + (parentItem.DataObject != null ? base.Count : 0);
            }
        }

        public override IEnumerator<IAttachment> GetEnumerator()
        {
            if (parentItem.parentItem != null)
                using (IEnumerator<IAttachment> parentEnumerator = ((ScheduleItem<TItem>)parentItem.parentItem).Attachments.GetEnumerator())
                    while (parentEnumerator.MoveNext())
                        yield return parentEnumerator.Current;
            // Without a DataObject there is no Oid to query, so only the parent's attachments are
            // returned.
            if (parentItem.DataObject != null)
                using (IEnumerator<IAttachment> baseEnumerator = GetBaseEnumeratorHelper())
                    while (baseEnumerator.MoveNext())
                        yield return baseEnumerator.Current;
        }

        /// <summary>
        /// Gives the iterator access to the base repository query for this item's own records
        /// through an ordinary method call.
        /// </summary>
        IEnumerator<IAttachment> GetBaseEnumeratorHelper()
        {
            return base.GetEnumerator();
        }


    }
}
