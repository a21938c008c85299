/*
 * Base class for drag-and-drop data that reaches the shell as files written only on demand.
 * Subclasses register file names through SetFile or SetFiles, which place them under this object's
 * temp directory and publish them as the FileDrop list. Subclasses also implement DoWork to write
 * those files. When FileDrop data is requested after the left mouse button is released, GetData
 * runs DoWork on a BackgroundWorker and pumps messages until completion sets downloaded. This way
 * the files exist before the drop target reads them, and the finalizer later deletes the temp
 * directory, ignoring any errors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using MailClient.UI.Mail;

namespace MailClient.UI.DragDropData {
	public abstract class ShellDataObject : DataObject {
		private bool downloaded;
		/// <summary>
		/// Full target paths in registration order; subclasses match them to their items by index.
		/// </summary>
		private List<string> files = new List<string>();
		private BackgroundWorker worker;
		private string tempPath;

		protected IList<string> Files {
			get { return files; }
		}

		public ShellDataObject() {
			worker = new BackgroundWorker();
			worker.DoWork += new DoWorkEventHandler(DoWork);
			worker.WorkerReportsProgress = true;
			worker.WorkerSupportsCancellation = true;
			worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
			// The finalizer deletes this directory recursively, so files written here last only as
			// long as the object.
			tempPath = CommonOperations.GetTempDirectory();
		}

		~ShellDataObject() {
			try {
				System.IO.Directory.Delete(tempPath, true);
			}
			catch {
			}
		}

		/// <summary>
		/// Implementation of the DoWork method, called by the worker upon the worker's lifetime.
		/// Use this to implement the operations needed for the data object to give the result.
		/// Like generate files etc.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected abstract void DoWork(object sender, DoWorkEventArgs e);

		private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
			// Completion is marshalled back to the UI thread, where it can only run because
			// GetData pumps messages with DoEvents.
			downloaded = true;
		}

		protected void SetFile(string fileName) {
			System.Collections.Specialized.StringCollection fileCollection = new System.Collections.Specialized.StringCollection();

			string targetFile = System.IO.Path.Combine(tempPath, CreateValidFilename(fileName));

			fileCollection.Add(targetFile);
			files.Add(targetFile);

			SetFileDropList(fileCollection);
		}

		protected void SetFiles(string[] fileNames) {
			Dictionary<string, int> paths = new Dictionary<string, int>();
			System.Collections.Specialized.StringCollection fileCollection = new System.Collections.Specialized.StringCollection();

			foreach (string fileName in fileNames) {
				string filename = CreateValidFilename(fileName);
				string originalfilename = filename;
				// Duplicates are matched ignoring case and numbered from the original name, e.g.
				// "a.txt", "a.txt", "A.txt" give "a.txt", "a_1.txt", "A_2.txt".
				while (paths.ContainsKey(filename.ToLowerInvariant())) { // windows argues about duplicate file names, eg. attachments from emails
					filename = string.Format("{0}_{1}{2}", System.IO.Path.GetFileNameWithoutExtension(originalfilename), paths[originalfilename.ToLowerInvariant()]++, System.IO.Path.GetExtension(originalfilename));
				}
				// Each final name, in lower case, starts its own counter at 1 for later clashes.
				paths.Add(filename.ToLowerInvariant(), 1);
				string targetFile = System.IO.Path.Combine(tempPath, filename);
				files.Add(targetFile);
				fileCollection.Add(targetFile);
			}

			SetFileDropList(fileCollection);
		}

		private string CreateValidFilename(string filename) {
			// Each invalid character becomes an underscore, e.g. "Meeting: 10/5" becomes "Meeting_
			// 10_5".
			char[] chars = System.IO.Path.GetInvalidFileNameChars();
			foreach (char c in chars) {
				filename = filename.Replace(c, '_');
			}
			return filename;
		}

		public override object GetData(string format) {
			// Runs only once the left button is up, meaning at drop rather than during the drag,
			// and only once, because downloaded stays true afterwards.
			if ((format == DataFormats.FileDrop) && ((Control.MouseButtons & MouseButtons.Left) == 0) && !downloaded) {
				worker.RunWorkerAsync();
				// Blocks the caller until the files are written, while DoEvents keeps the UI
				// painting and lets the completion event arrive.
				while (!downloaded) {
					Application.DoEvents();
				}
			}
			return base.GetData(format);
		}
	}
}
