/*
 * Lets one or more tasks be dragged out as .ics files. The constructors keep the tasks in order
 * and register one file name per task from its summary, and DoWork later writes tasks[i]'s
 * calendar to Files[i]. The file list and task list must therefore match in order and length.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using MailClient.Storage.Application.Task;
using System.IO;
using MailClient.Utils;
using System.Windows.Forms;
using MailClient.Resources;
using MailClient.Resources.UI;
using MailClient.iCalendar;

namespace MailClient.UI.DragDropData
{
	/// <summary>
	/// Drag and drop data object for a task.
	/// </summary>
	public class TaskDataObject : ShellDataObject
	{
		private IList<TaskItem> tasks;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="task">Task storage item.</param>
		public TaskDataObject(TaskItem task)
		{
			var list = new List<TaskItem>();
			list.Add(task);
			this.tasks = list;
			SetFile(task.Summary + ".ics");
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="tasks">Task items to drag.</param>
		public TaskDataObject(IEnumerable<TaskItem> tasks)
		{
			// This copy sets the index order; names come from a second pass over the same source.
			this.tasks = new List<TaskItem>(tasks);

			var names = new List<string>();
			foreach (var task in tasks)
			{
				names.Add(task.Summary + ".ics");
			}
			
			SetFiles(names.ToArray());
		}

		/// <summary>
		/// Asynchronous task item retriever and saver.
		/// </summary>
		/// <param name="sender">Ignored object.</param>
		/// <param name="e">Event arguments.</param>
		protected override void DoWork(object sender, DoWorkEventArgs e)
		{
			// Each task is saved separately; an error shows a message box with the path and does
			// not stop the remaining tasks.
			for (int i = 0; i < tasks.Count; ++i)
			{
				string path = Files[i];
				try
				{
					var worker = sender as BackgroundWorker;
					// Progress restarts at 0 for every file and reaches 100 when that file is
					// written.
					worker.ReportProgress(00);

					using (Stream output = new FileStream(path, FileMode.Create))
					{
						Calendar calendar = tasks[i].Calendar;
						// Creating the UID changes the task's stored calendar before its text is
						// composed and saved.
						calendar.GetFirstScheduleComponent().CreateUid();
						using (Stream input = new MemoryStream(Encoding.UTF8.GetBytes(calendar.Compose())))
						{
							// Cancel reflects only the last task's copy: a stopped copy sets it
							// true, but a later success sets it back to false.
							e.Cancel = !MailClient.Utils.Utils.CopyStream(input, output, worker);
						}
					}

					worker.ReportProgress(100);
				}
				catch (SystemException ex)
				{
					MessageBox.Show(
						String.Format(Schedule_base.ErrorWhenSavingItem, path, ex.Message),
						Schedule_base.Error,
						MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}
	}
}
