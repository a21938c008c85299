/*
 * Wraps a storage folder for CalDAV sync: it holds lock objects and a synchronize command
 * reference, keeps the folder's synchronize-action flags in its persisted property bag, and picks
 * the task or event repository by folder type.
 */
using MailClient.Storage.Application;
using MailClient.Storage.Data;
using Folder = MailClient.Storage.Application.Folder;

namespace MailClient.CalDav
{
	internal class FolderInfo
	{
		internal Folder folder;
		/// <summary>
		/// Volatile, so a thread reading this field sees the latest assigned command.
		/// </summary>
		public volatile SynchronizeItemsCommand synchronizeItemsCommand;
		public object folderLock = new object();
		public object itemsLock = new object();
		public object commandsLock = new object();

		public FolderInfo(Folder folder)
		{
			this.folder = folder;
		}

		public Folder Folder
		{
			get { return this.folder; }
		}

		public SynchronizeActions Actions
		{
			get 
			{
				object objActions;
				if (this.folder.dataObject.Properties.TryGetValue("synchronizeActions", out objActions))
				{
					// Stored as a boxed long, so it is unboxed to long before narrowing to the
					// enum.
					return (SynchronizeActions)(int)(long)objActions;
				}
				else
				{
					return SynchronizeActions.None;
				}
			}
			set 
			{
				// Written as long so the getter's unbox matches; the change is then saved with
				// "properties" named to Modify.
				this.folder.dataObject.Properties["synchronizeActions"] = (long)(int)value;
				RepositoryFactory.FolderRepository.Modify(new IFolder[] { this.folder.dataObject }, "properties");
			}
		}

		public IScheduleRepository ItemRepository
		{
			get 
			{
				// Tasks are kept apart from events; a folder that holds tasks uses the task store.
				return ((this.folder.Type & FolderType.Task) != 0 ? this.folder.TaskItems.ItemRepository : this.folder.EventItems.ItemRepository) as IScheduleRepository;
			}
		}
	}
}
