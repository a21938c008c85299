/*
 * Folder record in a hierarchy, holding a parent id, a name, a path with its delimiter character,
 * flags and a free-form property dictionary.
 */
using System;
using System.Collections.Generic;
using MailClient.Storage.Journal;

namespace MailClient.Storage.Data
{
	public interface IFolder : ISynchronizableRepositoryItem, IRepositoryItem
	{
		ulong ParentFolderId { get; set; }

		string Name { get; set; }

		char Delimiter { get; set; }

		string Path { get; set; }

		FolderFlags Flags { get; set; }

		IDictionary<string, object> Properties { get; }
	}
}
