/*
 * Folder-level synchronizer operations: create, remove, copy, move, rename and subfolder sync.
 * Only Move and Rename return results.
 */
using MailClient.Accounts;
using MailClient.Storage.Application;
using MailClient.Attachments;

namespace MailClient.Storage.Synchronization
{
	public interface IFolderSynchronizer
	{
		void SynchronizeSubfolders(Folder folder);

		void Create(Folder folder);

		void Remove(Folder folder);

		void Copy(Folder folder, Folder targetFolder);

		MoveResult Move(Folder folder, Folder targetFolder);

		bool Rename(Folder folder, string newName);
	}
}
