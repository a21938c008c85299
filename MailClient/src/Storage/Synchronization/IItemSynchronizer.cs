/*
 * Per-folder item synchronizer covering activation, add, copy, move, remove, modify, full
 * synchronize and prefetch. Copy and Modify take RepositoryItemPair values rather than plain
 * items. Move and Remove return result objects. Synchronize and PrefetchItems report completion
 * through an Action callback instead of a return value.
 */
using System;
using System.Collections.Generic;
using MailClient.Contact;
using MailClient.Storage.Application;
using MailClient.Storage.Data;
using MailClient.Commands;
using Folder = MailClient.Storage.Application.Folder;

namespace MailClient.Storage.Synchronization
{
	public interface IItemSynchronizer<TItem>
	{
		void Activate(Folder folder);

		void Deactivate(Folder folder);

		void Add(Folder folder, IEnumerable<TItem> items);

		void Copy(Folder folder, IEnumerable<RepositoryItemPair<TItem>> items, Folder targetFolder);

		MoveResult Move(Folder folder, IEnumerable<TItem> items, Folder targetFolder);

		RemoveResult Remove(Folder folder, IEnumerable<TItem> items);

		void Modify(Folder folder, IEnumerable<RepositoryItemPair<TItem>> items, IEnumerable<string> fields);

		void Synchronize(Folder folder, Action<CompletionEventArgs> completed);

		void PrefetchItems(Folder folder, IEnumerable<TItem> items, PrefetchType prefetchType, PrefetchPriority priority, Action<CompletionEventArgs> completed);
	}
}
