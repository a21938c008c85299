using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using MailClient.Commands;
using MailClient.Storage;
using MailClient.Storage.Application;
using MailClient.Storage.Query;
using MailClient.UI.Controls;

namespace MailClient.UI.Forms
{
	/// <summary>
	/// The status bar of the main window: the unread and total counts of the mail folder shown,
	/// the progress of the accounts' work and the chat status.
	/// </summary>
	public partial class formMain
	{
		private controlStatus status;

		partial void InitializeStatus()
		{
			status = new controlStatus();
			status.Name = "status";
			status.Dock = DockStyle.Bottom;
			Controls.Add(status);
			// The status bar goes below the panes, which fill what it leaves.
			splitMain.BringToFront();
			// The accounts' workers and other background work report on their own threads.
			WorkerStatus.StatusChanged += (sender, e) =>
			{
				WorkerStatus worker = (WorkerStatus)sender;
				ShowStatus(() => status.SetActionProgress(worker.Caption, worker.Detail, worker.Progress, worker.ProgressMaximum));
			};
			WorkerStatus.ExceptionReported += (sender, e) => ShowStatus(() => status.ReportException(e.Exception));
			GUIStatus.Instance.ActionAdded += (caption, text) => ShowStatus(() => status.SetActionProgress(caption, text, 0, 0));
			GUIStatus.Instance.ExceptionReported += (sender, e) => ShowStatus(() => status.ReportException(e.Exception));
		}

		private void ShowStatus(MethodInvoker show)
		{
			if (IsHandleCreated && !IsDisposed)
				BeginInvoke(show);
		}

		partial void ShowFolderLabels(Folder folder)
		{
			if (folder == null || (folder.Type & FolderType.Mail) == 0)
			{
				watchFolderCounts(null);
				status.ClearFolderLabels();
				return;
			}
			watchFolderCounts(folder);
			int unread = folder.CreateFilteredFolder(new QueryDefinition(new NotQuery(
				new FieldQuery("flags", ((uint)MailFlags.HasBeenRead).ToString(CultureInfo.InvariantCulture), FieldQuery.QueryMatchType.BitAnd)))).MailItems.Count;
			status.SetFolderLabels(unread, folder.MailItems.Count);
		}

		private Folder countedFolder;

		/// <summary>
		/// The counts follow the messages of the folder shown as they arrive, go, or are read.
		/// </summary>
		private void watchFolderCounts(Folder folder)
		{
			if (folder == countedFolder)
				return;
			if (countedFolder != null)
			{
				countedFolder.MailItems.NewItems -= folderCountsChanged;
				countedFolder.MailItems.RemoveItems -= folderCountsChanged;
				countedFolder.MailItems.RefreshItems -= folderCountsChanged;
			}
			countedFolder = folder;
			if (folder != null)
			{
				folder.MailItems.NewItems += folderCountsChanged;
				folder.MailItems.RemoveItems += folderCountsChanged;
				folder.MailItems.RefreshItems += folderCountsChanged;
			}
		}

		private void folderCountsChanged(object sender, System.EventArgs e)
		{
			Folder folder = countedFolder;
			ShowStatus(() => { if (folder == countedFolder) ShowFolderLabels(folder); });
		}
	}
}
