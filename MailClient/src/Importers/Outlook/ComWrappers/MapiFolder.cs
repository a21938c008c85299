/*
 * Wraps an Outlook MAPI folder. Its properties forward to the COM object.
 */
using System.Collections.Generic;

namespace MailClient.Importers.Outlook.ComWrappers
{
	using Outlook = Microsoft.Office.Interop.Outlook;

	public class MAPIFolder : AutoReleaseComObject<Outlook.MAPIFolder>
	{
		public MAPIFolder(Outlook.MAPIFolder mapiFolder) : base(mapiFolder) { }

		public Outlook.OlItemType DefaultItemType { get { return ComObject.DefaultItemType; } }
		public string FolderPath { get { return ComObject.FolderPath; } }
		public string Name { get { return ComObject.Name; } set { ComObject.Name = value;}}
		/// <summary>
		/// Each read builds a new Items wrapper around the COM collection.
		/// </summary>
		public Items Items { get { return new Items(this.ComObject.Items); } }
		/// <summary>
		/// Gets collection of subfolders.
		/// </summary>
		public IEnumerable<MAPIFolder> Folders
		{
			// Lazy iterator. The Folders collection wrapper is disposed when enumeration ends or
			// the enumerator is disposed early, and each subfolder is yielded in its own new
			// wrapper.
			get
			{
				using (var folders = new AutoReleaseComObject<Outlook.Folders>(this.ComObject.Folders))
				{
					foreach (Outlook.MAPIFolder folder in folders.ComObject)
						yield return new MAPIFolder(folder);
				}
			}
		}
	}
}
