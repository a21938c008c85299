/*
 * Imports vCard (.vcf) files into contact folders on a BackgroundWorker thread, through
 * ImportDataWorker. It first collects every file to import with its byte size, either from a
 * directory tree or from a given file list, so that progress can be reported as a share of total
 * bytes. Each file is then read card by card, each card is converted to a contact item, and items
 * are queued per target folder and written in batches. Parse errors are gathered into a
 * size-limited log shown when the run ends, and destination subfolders are created only once a
 * file is imported into them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MailClient.Storage.Application;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using MailClient.Storage.Application.Contact;
using MailClient.Extensions;
using MailClient.Utils;
using System.Threading;


namespace MailClient.Importers.Vcf
{
	internal class VcfImport : IImporterJob
	{
		/// <summary>
		/// Number of queued contacts that triggers a write; e.g. the 200th queued item flushes all
		/// 200 to the folder in one AddRange.
		/// </summary>
		private const int QUEUE_LENGTH = 200;

		/// <summary>
		/// A longer file path keeps its last 100 characters behind an abbreviation prefix, and a
		/// longer message keeps its first 100 characters.
		/// </summary>
		private const int ERROR_MAX_WIDTH = 100;
		/// <summary>
		/// Once the log reaches 30 rows, counting per-file header rows, an abbreviation line is
		/// appended and later errors are dropped.
		/// </summary>
		private const int ERROR_MAX_ROWS = 30;

		//Status
		private int fileDone;
		private int fileCount;
		private long sizeDone;
		private long sizeCount;
		private int contactsDone;
		private int contactsCount;
		private int lastDone;
		private long lastTime;
		private long startTime;
		private float lastSpeed;

		//Queue
		private List<ContactItem> contactQueue;
		/// <summary>
		/// Folder that every item in contactQueue belongs to; contactQueueSave writes the queue
		/// there.
		/// </summary>
		private Folder lastFolder;

		//Result info
		private DialogResult resultFileInfo;
		/// <summary>
		/// Once the user answers Yes to a parse-error prompt, later parse errors are logged without
		/// asking again.
		/// </summary>
		private DialogResult resultImportFailed;

		
		private string path;
		private Folder destinationFolder;
		private bool includeSubfolders;
		private bool preserveDirectoryStructure;

		//Error log
		private StringBuilder errorLog;
		private string errorFile;
		private int errorRows;
		private bool errorFull;

		/// <summary>
		/// Stays null when the directory constructor is used, so only the path branch runs.
		/// </summary>
		private IEnumerable<string> files;
		private BackgroundWorker worker;

		public VcfImport(string path, Folder destinationFolder, bool includeSubfolders, bool preserveDirectoryStructure)
		{
			this.path = path;
			this.includeSubfolders = includeSubfolders;

			files = null;
			this.destinationFolder = destinationFolder;
			this.preserveDirectoryStructure = preserveDirectoryStructure;

			init();
		}
		

		/// <summary>
		/// preserveDirectoryStructure keeps its default false here, since no folder tree is walked.
		/// </summary>
		public VcfImport(IEnumerable<string> files, Folder destinationFolder)
		{
			this.path = null;
			this.includeSubfolders = false;

			this.files = files;
			this.destinationFolder = destinationFolder;

			init();
		}

		private void init()
		{
			resultFileInfo = DialogResult.None;
			resultImportFailed = DialogResult.None;

			contactQueue = new List<ContactItem>();

			errorLog = new StringBuilder();
			errorFile = null;
			errorRows = 0;
			errorFull = false;
		}

		public void ImportDataWorker(object sender, DoWorkEventArgs e)
		{
			// Kept in a field because tryUpdateStatus reports progress through it.
			worker = sender as BackgroundWorker;
			CultureChanger.Instance.AddThread(Thread.CurrentThread);


			worker.ReportProgress(0, Resources.Importers.Vcf.Preparing);


			startTime = DateTime.Now.Ticks;
			lastTime = DateTime.Now.Ticks;
			lastDone = 0;
			lastSpeed = 0;

			contactsDone = 0;
			contactsCount = 0;

			fileDone = 0;
			sizeDone = 0;


			List<FileToImport> matches = new List<FileToImport>();
			// Root of the destination mapping; subfolders it creates get the Contact folder type.
			VirtualFolder virtualDestination = new VirtualFolder(destinationFolder, FolderType.Contact);
			

			try
			{
				if (path != null)
				{
					// The enumeration is lazy, so cancellation is checked after each file found,
					// and an IOException from reading a directory surfaces here.
					foreach (FileToImport file in getFilesFromFolder(path, string.Empty, includeSubfolders, virtualDestination, preserveDirectoryStructure))
					{
						fileCount++;
						sizeCount += file.Size;

						matches.Add(file);

						if (worker.CancellationPending)
						{
							worker.ReportProgress(100, Resources.Importers.Vcf.Cancelled);
							return;
						}
					}
				}

				if (files != null)
				{
					foreach (FileToImport file in getFilesFromFiles(files, virtualDestination))
					{
						fileCount++;
						sizeCount += file.Size;

						matches.Add(file);

						if (worker.CancellationPending)
						{
							worker.ReportProgress(100, Resources.Importers.Vcf.Cancelled);
							return;
						}
					}
				}				
			}
			catch (IOException exc)
			{
				// Answering Yes goes on importing the files found before the error; No ends the
				// job.
				if (MessageBox.Show(string.Format(Resources.Importers.Vcf.ErrorFileInfo, exc.Message), Resources.Importers.Vcf.Error, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
					return;
			}

			
			try
			{
				foreach (FileToImport match in matches)
				{
					if (worker.CancellationPending)
					{
						worker.ReportProgress(100, Resources.Importers.Vcf.Cancelled);
						return;
					}

					// No comes from a target folder that cannot hold contacts, or from the user
					// declining to continue after a read error.
					if (ImportFile(match) == DialogResult.No)
					{
						worker.ReportProgress(100, Resources.Importers.Vcf.Cancelled);
						return;
					}
				}
			}
			finally
			{
				// Runs even on cancel or exception, so a partly filled batch is still written.
				contactQueueSave();
			}


			if (errorLog.Length > 0)
			{
				errorLog.AppendFormat(Resources.Importers.Vcf.ErrorsImportText);
				MessageBox.Show(errorLog.ToString(), Resources.Importers.Vcf.ErrorsImport, MessageBoxButtons.OK, MessageBoxIcon.Information);
			}


			worker.ReportProgress(100, string.Format(Resources.Importers.Vcf.Completed, contactsDone, contactsCount));
		}
		


		/// <summary>
		/// Recurses into subdirectories; with preserveDirectoryStructure each directory maps to a
		/// child destination of the same name, otherwise all files go to the same destination.
		/// </summary>
		private IEnumerable<FileToImport> getFilesFromFolder(string folder, string baseFolder, bool includeSubfolders, VirtualFolder destinationFolder, bool preserveDirectoryStructure)
		{
			foreach (FileToImport file in getFilesFromFiles(Directory.GetFiles(folder, "*.vcf"), destinationFolder))
				yield return file;


			if (includeSubfolders)
				foreach (string subfolder in Directory.GetDirectories(folder))
				{
					string nameFolder = Path.GetFileName(subfolder);

					VirtualFolder newDestination;
					if (preserveDirectoryStructure)
						newDestination = destinationFolder.GetSubfolder(nameFolder);
					else
						newDestination = destinationFolder;

					foreach (FileToImport file in getFilesFromFolder(subfolder, baseFolder + Path.DirectorySeparatorChar + nameFolder, includeSubfolders, newDestination, preserveDirectoryStructure))
						yield return file;
				}
		}


		/// <summary>
		/// A path whose FileInfo cannot be created is reported and left out of the results.
		/// </summary>
		private IEnumerable<FileToImport> getFilesFromFiles(IEnumerable<string> files, VirtualFolder destination)
		{
			foreach (string file in files)
			{
				FileInfo info = null;
				try
				{
					info = new FileInfo(file);
				}
				catch (Exception ex)
				{
					info = null;
					if (resultFileInfo != DialogResult.Yes)
						MessageBox.Show(string.Format(Resources.Importers.Vcf.ErrorFileInfo, ex.Message), Resources.Importers.Vcf.Error, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
				}

				if (info != null)
					yield return new FileToImport(info.FullName, destination, info.Length);
			}
		}


		private DialogResult ImportFile(FileToImport import)
		{
			try
			{
				// Reading ContactFolder creates a pending subfolder if it does not exist yet.
				if ((import.ContactFolder.Type & FolderType.Contact) == 0)
				{
					MessageBox.Show(string.Format(Resources.Importers.Vcf.CannotImportFile,
						Path.GetFileName(import.File),
						import.ContactFolder.DisplayName), Resources.UI.Forms.ErrorTitle, MessageBoxButtons.OK);
					return DialogResult.No;
				}

				using (iCalendar.CalendarStreamReader reader = new iCalendar.CalendarStreamReader(new System.IO.FileStream(import.File, System.IO.FileMode.Open, System.IO.FileAccess.Read)))
				{
					while (!reader.EndOfStream)
					{
						// Counted before parsing, so cards that fail still count toward the total
						// shown on completion.
						contactsCount++;

						try
						{
							tryUpdateStatus(import.File, reader.BaseStream.Position);

							iCalendar.Card icard = new iCalendar.Card(reader);
							MailClient.Contact.IContact card = MailClient.Contact.ContactConvert.ToContact(icard);
							UI.Contacts.CommonOperations.UpdateIMBoundAccount(card);
							ContactItem item = new ContactItem(card);
							contactQueueAdd(import.ContactFolder, item);
							
							contactsDone++;
						}
						catch (FormatException exc)
						{
							errorLogAppend(import.File, exc.Message);
							
							if (resultImportFailed != DialogResult.Yes)
								resultImportFailed = MessageBox.Show(
									string.Format(Resources.Importers.Vcf.ErrorFileInfo, exc.Message),
									Resources.Importers.Vcf.Error,
									MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);

							// Cancel abandons only the rest of this file; None lets the caller go
							// on to the next file.
							if (resultImportFailed == DialogResult.Cancel)
								return DialogResult.None;

							// Skips the rest of the broken card so the next loop iteration starts
							// at the following card.
							iCalendar.Card.TryReachEndOfTheComponent(reader);
						}
					}

					fileDone++;
					// Progress counts the whole file length only once the file is finished; until
					// then tryUpdateStatus adds the current stream position.
					sizeDone += reader.BaseStream.Length;
				}
			}
			catch (IOException exc)
			{
				return MessageBox.Show(string.Format(Resources.Importers.Vcf.ImportError, exc.Message), Resources.Importers.Vcf.Error, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
			}

			return DialogResult.None;
		}



		public string Name
		{
			get
			{
				return Resources.Importers.Vcf.Name;
			}
		}


		/// <summary>
		/// Default destination: the default contacts folder of the default local account.
		/// </summary>
		public static Folder GetDefaultTargetFolder()
		{
			return MailClient.Accounts.AccountManager.Instance.DefaultLocalAccount.GetSpecialFolder(SpecialFolderType.DefaultContacts);
		}



		/// <summary>
		/// A header row naming the file is written only when the file differs from the previous
		/// error's file.
		/// </summary>
		protected void errorLogAppend(string file, string message)
		{
			if (errorFull)
				return;

			if (!file.Equals(errorFile))
			{
				errorFile = file;
				if (file.Length > ERROR_MAX_WIDTH)
					file = Resources.Importers.Vcf.Abbreviation + file.Substring(file.Length-ERROR_MAX_WIDTH);
				
				errorLog.AppendLine(string.Format(Resources.Importers.Vcf.LogFile, file));
				errorRows++;
			}

			if (message.Length > ERROR_MAX_WIDTH)
				message = message.Substring(0, ERROR_MAX_WIDTH) + Resources.Importers.Vcf.Abbreviation;
			errorRows++;

			errorLog.AppendLine("  " + string.Format(Resources.Importers.Vcf.LogRow, message));

			if (errorRows >= ERROR_MAX_ROWS)
			{
				errorLog.AppendLine(Resources.Importers.Vcf.Abbreviation);
				errorFull = true;
			}
		}


		/// <summary>
		/// Ticks are 100 ns, so updates run at most every 0.5 s; e.g. 300 contacts over 6,000,000
		/// ticks (0.6 s) gives 500 per second, and sizeDone 4000 plus position 1000 of sizeCount
		/// 10000 gives 50 percent, clamped to 0–100.
		/// </summary>
		protected void tryUpdateStatus(string fileName, long position)
		{
			if (DateTime.Now.Ticks - lastTime > 5000000)
			{
				lastSpeed = (contactsDone - lastDone) / ((DateTime.Now.Ticks - lastTime) / 10000000f);
				lastTime = DateTime.Now.Ticks;
				lastDone = contactsDone;

				string status = string.Format(Resources.Importers.Vcf.StatusMessage, fileName, fileDone.ToString(), fileCount.ToString(), lastSpeed);
				int process = Math.Min((int)((sizeDone + position) / (float)sizeCount * 100f), 100);

				if (process > 100) process = 100;
				if (process < 0) process = 0;

				worker.ReportProgress(process, status);
			}
		}


		/// <summary>
		/// A change of folder (by reference) first flushes the queue to the old folder so no batch
		/// mixes targets; on the first call the queue is empty and nothing is written.
		/// </summary>
		protected void contactQueueAdd(Folder folder, ContactItem item)
		{
			if (folder != lastFolder)
			{
				contactQueueSave();
				lastFolder = folder;
			}

			contactQueue.Add(item);

			if (contactQueue.Count >= QUEUE_LENGTH)
				contactQueueSave();
		}


		protected void contactQueueSave()
		{
			if (contactQueue.Count > 0)
			{
				lastFolder.ContactItems.AddRange(contactQueue);
				contactQueue.Clear();
			}
		}


		/// <summary>
		/// One source file with its mapped destination and its byte size for progress.
		/// </summary>
		class FileToImport
		{
			public readonly string File;
			public readonly VirtualFolder VirtualFolder;
			public readonly long Size;

			public FileToImport(string file, VirtualFolder virtualFolder, long size)
			{
				File = file;
				VirtualFolder = virtualFolder;
				Size = size;
			}

			public Folder ContactFolder
			{
				get
				{
					return VirtualFolder.Folder;
				}				
			}
		}



		/// <summary>
		/// A root wraps an existing folder; a child keeps only its parent and name until Folder is
		/// read, then creates the real folder under its parent's folder, creating ancestors first,
		/// and caches it.
		/// </summary>
		class VirtualFolder
		{
			private Folder folder;

			private VirtualFolder parent;
			private string name;
			private FolderType type;

			public VirtualFolder(Folder folder, FolderType type)
			{
				this.folder = folder;
				this.type = type;

				this.parent = null;
				this.name = null;
			}

			private VirtualFolder(VirtualFolder parent, string name, FolderType type)
			{
				this.folder = null;
				this.type = type;
				this.parent = parent;
				this.name = name;
			}

			public VirtualFolder GetSubfolder(string folderName)
			{
				return new VirtualFolder(this, folderName, type);
			}

			public Folder Folder
			{
				get
				{
					if (folder == null)
						folder = parent.Folder.CreateFolder(new Folder(type, name));

					return folder;
				}
			}
		}
	}
}
