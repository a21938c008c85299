using System;
using System.Windows.Forms;
using MailClient.Storage.Application;
using MailClient.UI.Controls;

namespace MailClient.UI.Forms
{
	/// <summary>
	/// The task pane of the main window: the task list of the selected task folder.
	/// </summary>
	public partial class formMain
	{
		private controlTasks tasks;

		partial void InitializeTasksPane()
		{
			tasks = new controlTasks();
			tasks.Name = "tasks";
			paneDeletes[tasks] = tasks.Delete;
		}

		partial void ShowTaskFolder(Folder folder, ref Control pane)
		{
			tasks.Folder = folder;
			pane = tasks;
		}

		/// <summary>
		/// Opens the form of a new task in the task folder shown, else in the default one.
		/// </summary>
		public void ShowNewTask()
		{
			Folder folder = SelectedFolder;
			if (folder == null || (folder.Type & FolderType.Task) == 0)
				folder = Program.AccountManager.DefaultLocalAccount.GetSpecialFolder(SpecialFolderType.DefaultTasks);
			formTask.ShowTaskForm(folder, DateTime.Now);
		}
	}
}
