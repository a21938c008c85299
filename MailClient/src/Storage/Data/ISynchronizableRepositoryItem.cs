/*
 * Synchronization state for an item: flags, untyped unique and version ids, synchronization bits
 * and an OldFolderId.
 */
using System;
using MailClient.Schedule;

namespace MailClient.Storage.Data
{
	public interface ISynchronizableRepositoryItem
	{
		ItemFlags Flags { get; set; }

		object UniqueId { get; set; }

		object VersionId { get; set; }

		ulong SynchronizationFlags { get; set; }

		ulong OldFolderId { get; set; }
	}
}
