/*
 * Copies mail from another program's base files into this application's folder tree, running on a
 * BackgroundWorker. The source directory comes from a registry value or the caller.
 * ImportDataWorker starts the recursive ImportFolder, which first mirrors each subdirectory
 * (except $KNOWN$) as a child mail folder and then loads every .tbb file in the current directory
 * into the current folder. Cancellation is checked after each subfolder and each file, and a false
 * result marks the work cancelled.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;
using System.ComponentModel;
using System.Threading;
using System.IO;
using MailClient.Utils;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Mail;
using MailClient.Storage.Application.Mail.Messages;

namespace MailClient.Importers.TheBat
{
	class TheBatImport : IImporterJob
	{
		private string workingDirectory;
		private Folder destinationFolder;
		public TheBatImport(Folder destinationFolder)
		{
			// The key is opened read-only, and if it is missing the constructor throws.
			RegistryKey registry = Registry.CurrentUser.OpenSubKey(@"Software\RIT\The Bat!", false);
			if (registry == null)
			{
				throw new MailExceptions.OperationException(Resources.Importers.TheBat.CouldnTDetermineWhere);
			}

			// A missing value becomes an empty string, and environment variables in the path are
			// expanded.
			workingDirectory = Environment.ExpandEnvironmentVariables((string)registry.GetValue("Working Directory", "")); 
			this.destinationFolder = destinationFolder;
		}
		/// <summary>
		/// Imports the bases under the given working directory (where the registry has none, as
		/// on Linux).
		/// </summary>
		public TheBatImport(string workingDirectory, Folder destinationFolder)
		{
			this.workingDirectory = workingDirectory;
			this.destinationFolder = destinationFolder;
		}
		public void ImportDataWorker(object sender, DoWorkEventArgs e)
		{
			BackgroundWorker worker = sender as BackgroundWorker;
			CultureChanger.Instance.AddThread(Thread.CurrentThread);
			try
			{
				// ImportFolder returns false only after seeing a pending cancellation, so Cancel
				// records a user stop, while the catch below records a failure.
				e.Cancel = !ImportFolder(worker, workingDirectory, string.Empty, destinationFolder);
			}
			catch (Exception ex)
			{
				e.Cancel = true;
				MessageBox.Show(Resources.Importers.TheBat.AnErrorOccuredDuringThe + ex.Message, Resources.Importers.TheBat.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			// This runs after success, cancellation and error alike.
			worker.ReportProgress(100, Resources.UI.Forms.Completed);
		}

		private bool ImportFolder(BackgroundWorker worker, string folder, string baseFolder, Folder mailFolder)
		{
			foreach (string subFolder in Directory.GetDirectories(folder))
			{
				string folderName = Path.GetFileName(subFolder);
				//ignore the known folder
				if (folderName.Equals("$KNOWN$")) continue;

				Folder newMailFolder = mailFolder.CreateFolder(new Folder(FolderType.Mail, folderName));
				// The recursive result is ignored, but the CancellationPending check below stops
				// this level too.
				ImportFolder(worker, subFolder, baseFolder + "/" + folderName, newMailFolder);
				if (worker.CancellationPending) return false;
			}

			foreach (string filename in Directory.GetFiles(folder, "*.tbb"))
			{
				string item = string.Format(Resources.Importers.TheBat.ImportingFolder0, baseFolder);
				worker.ReportProgress(0, item);

				using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
				{
					TheBatBaseFile baseFile = new TheBatBaseFile(stream);

					List<MailItem> list = new List<MailItem>();
					// Messages are flushed in batches of about 1 MiB; with 100000-byte messages,
					// 3080 + 11 × 100048 = 1103608 is the first count to reach 1048576, so every
					// 11th message triggers AddRange.
					long size = 3080;
					long totalSize = 0;
					foreach (MailItem mail in baseFile.Messages)
					{
						list.Add(mail);
						size += (48 + mail.Size);
						if (size >= 1024 * 1024)
						{
							mailFolder.MailItems.AddRange(list);
							list.Clear();
							totalSize += size;
							size = 0;
							// Only flushed batches count toward this percentage, so the last
							// partial batch shows up only in the report of 100 after the file.
							worker.ReportProgress((int)((totalSize * 100) / stream.Length));
						}
					}
					if (list.Count > 0)
					{
						mailFolder.MailItems.AddRange(list);
					}
				}
				worker.ReportProgress(100);
				// Cancellation is checked only between files, so a large file is never stopped
				// partway through.
				if (worker.CancellationPending) return false;
			}
			return true;
		}

		public string Name
		{
			get { return Resources.Importers.TheBat.ImportingFromFolder; }
		}
	}
}
