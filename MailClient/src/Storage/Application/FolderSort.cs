using System;
using MailClient.Mail;

namespace MailClient.Storage.Application
{
    static class FolderSort
    {
		/// <summary>
		/// This make possible on all projects to got somehow unique key
		/// </summary>
		/// <param name="folder">Folder from which we extract id</param>
		/// <returns>Folder id</returns>
		public static IComparable GetFolderSortKey(Folder folder)
		{
			// Any IComparable works as a key; the Oid is unique per folder, so no two folders
			// compare equal.
			return folder.dataObject.Oid;
		}

		/// <summary>
		/// Used when sorting folders by name.
		/// Coonvert oid (which is only reason of extending this layer) to a folder friendly name
		/// </summary>
		/// <param name="id">Folder id</param>
		/// <returns>Localized folder friendly name</returns>
		public static IComparable LocalizeFolder(IComparable id)
		{
			// Convert rather than unbox, so a boxed ulong or long key both yield the ulong Oid.
			// An unknown Oid sorts as an empty name.
			Folder f = Folder.GetFolderObjectByOid(Convert.ToUInt64(id));
			if (f != null)
				return f.DisplayName;
			else
				return string.Empty;
		}
    }
}
