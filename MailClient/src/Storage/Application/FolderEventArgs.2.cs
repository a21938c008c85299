/*
 * Event data that carries one folder, fixed at construction and read-only afterwards.
 */
using System;

namespace MailClient.Storage.Application
{
	public class FolderEventArgs<TFolder>: EventArgs
	{
		private TFolder folder;

		public TFolder Folder
		{
			get { return this.folder; }
		}

		public FolderEventArgs(TFolder folder)
		{
			this.folder = folder;
		}
	}
}
