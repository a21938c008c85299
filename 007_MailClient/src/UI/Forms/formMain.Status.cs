using System.Globalization;
using System.Windows.Forms;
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
			// What the accounts report from their threads shows in the status line.
			GUIStatus.Instance.ActionAdded += guiStatus_ActionAdded;
			GUIStatus.Instance.ExceptionReported += guiStatus_ExceptionReported;
			Disposed += delegate
			{
				GUIStatus.Instance.ActionAdded -= guiStatus_ActionAdded;
				GUIStatus.Instance.ExceptionReported -= guiStatus_ExceptionReported;
			};
		}

		private void guiStatus_ActionAdded(string name, string detail)
		{
			// Shown the way an error is, so it stays until the next action replaces it.
			guiStatus_ExceptionReported(new System.Exception(name + ": " + detail));
		}

		private void guiStatus_ExceptionReported(System.Exception exception)
		{
			status.SafeBeginInvoke(new MethodInvoker(delegate { status.ReportException(exception); }));
		}

		partial void ShowFolderLabels(Folder folder)
		{
			if (folder == null || (folder.Type & FolderType.Mail) == 0)
			{
				status.ClearFolderLabels();
				return;
			}
			int unread = folder.CreateFilteredFolder(new QueryDefinition(new NotQuery(
				new FieldQuery("flags", ((uint)MailFlags.HasBeenRead).ToString(CultureInfo.InvariantCulture), FieldQuery.QueryMatchType.BitAnd)))).MailItems.Count;
			status.SetFolderLabels(unread, folder.MailItems.Count);
		}
	}
}
