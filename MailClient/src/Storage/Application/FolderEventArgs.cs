using System;

using MailClient.Utils;
using MailClient.Db;
using MailClient.Resources.Storage.Application;
using MailClient.Data.Templates;

namespace MailClient.Storage.Application
{
	/// <summary>
	/// Contains Folder-related information.
	/// </summary>
	public class FolderEventArgs : EventArgs {
		/// <summary>
		/// The constructor does not check folder, so the value may be null.
		/// </summary>
		private Folder folder;

		/// <summary>
		/// Gets <seealso cref="Folder"/> object on which the event occurred.
		/// </summary>
		public Folder Folder {
			get { return folder; }
		}

		/// <summary>
		/// Creates a new instance of <seealso cref="FolderEventArgs"/> class.
		/// </summary>
		/// <param name="folder">A <seealso cref="Folder"/> object</param>
		public FolderEventArgs(Folder folder) {
			this.folder = folder;
		}
	}
}
