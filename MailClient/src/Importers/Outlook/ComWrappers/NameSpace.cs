using System.Collections.Generic;

namespace MailClient.Importers.Outlook.ComWrappers
{
	using Outlook = Microsoft.Office.Interop.Outlook;

	/// <summary>
	/// The MAPI namespace of the running Outlook: its stores and their default folders.
	/// </summary>
	public class NameSpace : AutoReleaseComObject<Outlook.NameSpace>
	{
		public NameSpace(Outlook.NameSpace nameSpace) : base(nameSpace) { }

		/// <summary>
		/// The returned folder wrapper is owned by the caller.
		/// </summary>
		public MAPIFolder GetDefaultFolder(Outlook.OlDefaultFolders folderType)
		{
			return new MAPIFolder(ComObject.GetDefaultFolder(folderType));
		}

		/// <summary>
		/// The top-level folders, one per store; each yielded MAPIFolder is owned and disposed by
		/// the caller.
		/// </summary>
		public IEnumerable<MAPIFolder> Folders
		{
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
