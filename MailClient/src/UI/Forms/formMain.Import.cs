/*
 * Adds an Import submenu to File and one handler per source. Each handler asks for its input
 * through a file or folder dialog and stops when the dialog gives null. It then chooses the
 * destination through importTarget, builds an importer job and passes it to runImport. Two
 * handlers open a whole store first and include each of its folders, walking the folder tree with
 * a stack.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MailClient.Accounts;
using MailClient.Importers;
using MailClient.Importers.Dbx;
using MailClient.Importers.Eml;
using MailClient.Importers.Facebook;
using MailClient.Importers.Google;
using MailClient.Importers.Ics;
using MailClient.Importers.Outlook;
using MailClient.Importers.TheBat;
using MailClient.Importers.Vcf;
using MailClient.Importers.Wab;
using MailClient.Storage.Application;

namespace MailClient.UI.Forms
{
	/// <summary>
	/// The import menu of the main window (File, Import): each entry asks for its source and runs
	/// the importer through formProgress. Calendar and contact files can also be dropped on the
	/// calendar and the contacts.
	/// </summary>
	public partial class formMain
	{
		partial void InitializeImport()
		{
			ToolStripMenuItem menuItem_Import = new ToolStripMenuItem("&Import");
			menuItem_Import.Name = "menuItem_Import";
			menuItem_Import.DropDownItems.Add(new ToolStripMenuItem("&Calendar files (.ics)...", null, delegate { importIcsFiles(); }));
			menuItem_Import.DropDownItems.Add(new ToolStripMenuItem("Calendar from a &web address...", null, delegate { importIcsAddress(); }));
			menuItem_Import.DropDownItems.Add(new ToolStripMenuItem("C&ontact files (.vcf)...", null, delegate { importVcf(); }));
			menuItem_Import.DropDownItems.Add(new ToolStripMenuItem("&Messages (.eml) from a folder...", null, delegate { importEml(); }));
			menuItem_Import.DropDownItems.Add(new ToolStripMenuItem("Outlook &Express folders...", null, delegate { importDbx(); }));
			menuItem_Import.DropDownItems.Add(new ToolStripMenuItem("Windows &Address Book (.wab)...", null, delegate { importWab(); }));
			menuItem_Import.DropDownItems.Add(new ToolStripMenuItem("The &Bat! message bases...", null, delegate { importTheBat(); }));
			menuItem_Import.DropDownItems.Add(new ToolStripMenuItem("O&utlook", null, delegate { importOutlook(); }));
			menuItem_Import.DropDownItems.Add(new ToolStripMenuItem("&Google contacts", null, delegate { importGoogle(); }));
			menuItem_Import.DropDownItems.Add(new ToolStripMenuItem("&Facebook friends", null, delegate { importFacebook(); }));
			// Before the separator and Exit.
			menuItem_File.DropDownItems.Insert(Math.Max(0, menuItem_File.DropDownItems.Count - 2), menuItem_Import);
		}

		/// <summary>
		/// Shows the job's ImportDataWorker in a progress dialog owned by the main window and
		/// returns only after that dialog closes, disposing it through using.
		/// </summary>
		private void runImport(IImporterJob job)
		{
			using (formProgress form = new formProgress(job.Name, job.ImportDataWorker, false))
				form.ShowDialog(this);
		}

		/// <summary>
		/// The selected folder when it holds such items, otherwise the local folder of that kind.
		/// </summary>
		private Folder importTarget(FolderType type, SpecialFolderType special)
		{
			// FolderType is tested as flags, so any shared bit makes the selected folder the
			// target; with a mail folder selected, for example, an .ics import finds no match and
			// falls back to the default local calendar, as it does with no selection.
			Folder folder = SelectedFolder;
			if (folder != null && (folder.Type & type) != 0)
				return folder;
			return Program.AccountManager.DefaultLocalAccount.GetSpecialFolder(special);
		}

		private string[] askFiles(string filter, bool multiselect)
		{
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				// An all-files pair is appended, so "Contact files (*.vcf)|*.vcf" becomes four
				// parts and the dialog offers two choices.
				dialog.Filter = filter + "|All files (*.*)|*.*";
				dialog.Multiselect = multiselect;
				// Null means cancelled; with Multiselect false, FileNames holds the one chosen
				// path, read by importWab as files[0].
				return dialog.ShowDialog(this) == DialogResult.OK ? dialog.FileNames : null;
			}
		}

		private string askFolder(string description)
		{
			using (FolderBrowserDialog dialog = new FolderBrowserDialog())
			{
				dialog.Description = description;
				return dialog.ShowDialog(this) == DialogResult.OK ? dialog.SelectedPath : null;
			}
		}

		private void importIcsFiles()
		{
			string[] files = askFiles("Calendar files (*.ics)|*.ics", true);
			// The chosen paths become one string separated by semicolons, e.g. a.ics and b.ics
			// give "a.ics;b.ics"; VcfImport takes the array itself.
			if (files != null)
				runImport(new IcsImport(string.Join(";", files), importTarget(FolderType.Event, SpecialFolderType.DefaultCalendar)));
		}

		private void importIcsAddress()
		{
			using (FormInputBox form = new FormInputBox("Import calendar", "Web address (http or https) of the calendar:", "https://"))
			{
				// Cancel, or text that is empty after trimming, ends without importing; otherwise
				// the trimmed text is the address.
				if (form.ShowDialog(this) == DialogResult.OK && form.Result.Trim().Length > 0)
					runImport(new IcsImport(form.Result.Trim(), importTarget(FolderType.Event, SpecialFolderType.DefaultCalendar)));
			}
		}

		private void importVcf()
		{
			string[] files = askFiles("Contact files (*.vcf)|*.vcf", true);
			if (files != null)
				runImport(new VcfImport(files, importTarget(FolderType.Contact, SpecialFolderType.DefaultContacts)));
		}

		private void importEml()
		{
			string path = askFolder("The folder of the .eml files (its subfolders are imported as folders too):");
			if (path != null)
				runImport(new EmlImport(path, importTarget(FolderType.Mail, SpecialFolderType.Inbox), true));
		}

		/// <summary>
		/// Imports every folder of the store; the folders keep their names and places under the
		/// local folders.
		/// </summary>
		private void importDbx()
		{
			string path = askFolder("The Outlook Express store folder (the one with folders.dbx):");
			if (path == null)
				return;
			Importer.TryOpenActions action;
			// The open is repeated for as long as it answers Retry; any other answer but OK then
			// stops the import.
			while ((action = Importer.TryOpenRootFoldersFile(path)) == Importer.TryOpenActions.Retry)
			{
			}
			if (action != Importer.TryOpenActions.OK)
				return;

			Importer importer = new Importer(path);
			// Every folder reachable from RootFolders ends up in ImportFolders, each parent before
			// its children, because a folder is added when popped and only then are its subfolders
			// pushed.
			Stack<Importers.Dbx.MailFolder> pending = new Stack<Importers.Dbx.MailFolder>(importer.RootFolders);
			while (pending.Count > 0)
			{
				Importers.Dbx.MailFolder folder = pending.Pop();
				importer.ImportFolders.Add(folder);
				foreach (Importers.Dbx.MailFolder subfolder in folder.Subfolders)
					pending.Push(subfolder);
			}
			runImport(importer);
		}

		private void importWab()
		{
			string[] files = askFiles("Windows Address Book (*.wab)|*.wab", false);
			if (files != null)
				runImport(new WABImporter(files[0], null));
		}

		private void importTheBat()
		{
			string path = askFolder("The working directory of The Bat! (with the folders of its message bases):");
			if (path != null)
				runImport(new TheBatImport(path, importTarget(FolderType.Mail, SpecialFolderType.Inbox)));
		}

		/// <summary>
		/// Imports every folder Outlook shows.
		/// </summary>
		private void importOutlook()
		{
			// Creating the importer can throw; its message is shown in an error box and the import
			// ends there.
			OutlookImport import;
			try
			{
				import = new OutlookImport();
			}
			catch (Exception e)
			{
				MessageBox.Show(this, string.Format(Resources.Importers.Outlook.AnExceptionHappened, e.Message), Resources.UI.Forms.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			// The same stack walk as in importDbx, but each folder is marked by setting Import
			// instead of being added to a list.
			Stack<OutlookImportFolder> pending = new Stack<OutlookImportFolder>(import.RootFolders);
			while (pending.Count > 0)
			{
				OutlookImportFolder folder = pending.Pop();
				folder.Import = true;
				foreach (OutlookImportFolder subfolder in folder.SubFolders)
					pending.Push(subfolder);
			}
			runImport(import);
		}

		/// <summary>
		/// Signs in with the user name and password of the account of the selected folder.
		/// </summary>
		private void importGoogle()
		{
			// With no selected folder, or one whose Account is null, the importer gets
			// FallbackMailAccount.
			IAccount account = SelectedFolder != null ? SelectedFolder.Account : null;
			runImport(new GoogleContactsImport(account ?? Program.AccountManager.FallbackMailAccount));
		}

		/// <summary>
		/// The friends the service gives (the stand-in of the service that is gone gives those put
		/// in it).
		/// </summary>
		private void importFacebook()
		{
			global::Facebook.API.FacebookAPI facebook = new global::Facebook.API.FacebookAPI();
			// GetFriends runs here on the UI thread, before the progress dialog opens, and its
			// result is copied into a new List for the importer.
			runImport(new FacebookImport(facebook, new List<global::Facebook.Entity.User>(facebook.GetFriends())));
		}
	}
}
