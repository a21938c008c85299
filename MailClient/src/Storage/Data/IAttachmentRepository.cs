/*
 * Attachment repository: generic item storage plus bulk removal of attachments by owning item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MailClient;
using MailClient.Storage;
using MailClient.Storage.Data.Kernel;
using MailClient.Storage.Application;
using MailClient.Storage.Query;
using MailClient.Attachments;

namespace MailClient.Storage.Data
{
	public interface IAttachmentRepository : IRepository<IAttachmentRepositoryItem>, IRepositoryBase, IDisposable
	{
		/// <summary>
		/// T may be any IRepositoryItem, and attachmentsItemType gives the owners' kind.
		/// </summary>
		void RemoveItemAttachments<T>(IEnumerable<T> items, AttachmentsItemType attachmentsItemType) where T: IRepositoryItem;
	}
}
