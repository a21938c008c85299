/*
 * Describes one Outlook folder as a node in a tree offered for import selection. Its path, display
 * name and default Outlook item type are fixed at construction, while the Import flag can be
 * changed and starts false.
 */
using System.Collections.Generic;

using MailClient;
using MailClient.Mail;
using MailClient.Security;
using MailClient.Settings;
using MailClient.Sync;
using MailClient.Utils;
using MailClient.Windows;
using MailClient.Windows.Main;
using MailClient.Windows.Messager;
using MailClient.Windows.Messager.Options;
using MailClient.Commands;
using MailClient.Scripting;
using MailClient.Accounts;
using MailClient.Storage;

using Microsoft.Win32;
using MailClient.Windows.Import;

namespace MailClient.Importers.Outlook
{
	public class OutlookImportFolder
	{
		private string folderPath;
		private string folderName;
		private bool import;
		private List<OutlookImportFolder> subFolders;
		private Microsoft.Office.Interop.Outlook.OlItemType defaultFolderType;

		public string FolderPath
		{
			get { return this.folderPath; }
		}


		public string FolderName
		{
			get { return this.folderName; }
		}

		public bool Import
		{
			get { return this.import; }
			set { this.import = value; }
		}


		public List<OutlookImportFolder> SubFolders
		{
			get { return this.subFolders; }
		}

		public Microsoft.Office.Interop.Outlook.OlItemType DefaultFolderType
		{
			get { return this.defaultFolderType; }
		}

		public OutlookImportFolder(string folderpath, string foldername ,Microsoft.Office.Interop.Outlook.OlItemType type)
		{
			folderPath = folderpath;
			folderName = foldername;
			defaultFolderType = type;
			import = false;
			// The subfolder list starts empty and is exposed by reference, so callers build the
			// tree by adding children to it; nothing in this class fills it.
			subFolders = new List<OutlookImportFolder>();
		}
	}
}
