/*
 * Stored mail message with its envelope, MIME structure, flags, type, size and dates. Its
 * MailFlags Flags hides the ItemFlags Flags of ISynchronizableRepositoryItem.
 */
using System;
using MailClient.Categories;
using MailClient.Mail;

namespace MailClient.Storage.Data
{
	public interface IMailRepositoryItem : IRepositoryItemWithFolder, IRepositoryItemWithAccount, ISynchronizableRepositoryItem, ICategorizableRepositoryItem, IRepositoryItem
	{
		IMailEnvelope Envelope { get; }

		IMimePart Structure { get; }

		MailFlags Flags { get; set; }

		MailType Type { get; }

		long Size { get; }

		DateTime ReceivedDate { get; }

		long OperationsPerformed { get; }

		TimeSpan EditTime { get; }
	}
}
