/*
 * Shows a tasks folder of the shared local test profile in a task pane on its own form. It then
 * creates a task through the task form and waits until the pane lists it. Rows are read by
 * hit-testing the grid, not through its data.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Task;
using Folder = MailClient.Storage.Application.Folder;
using MailClient.UI.Controls;
using MailClient.UI.Forms;
using Xunit;

namespace MailClient.Tests.CalendarViews
{
    /// <summary>
    /// The task pane (controlTasks) as the main window shows a task folder in it.
    /// </summary>
    public class TaskPaneTests
    {
        /// <summary>
        /// The summaries of the tasks the pane lists, row by row.
        /// </summary>
        static List<string> Listed(controlTasks tasks)
        {
            List<string> summaries = new List<string>();
            for (int row = 0; row < tasks.DataGrid.RowCount; row++)
            {
                // Hit-tests the middle of each row below the header: with a header of 20 and a row
                // height of 18, row 2 is probed at y = 20 + 36 + 9 = 65. Rows without a TaskItem
                // are skipped.
                Point point = new Point(10, tasks.DataGrid.ColumnHeaderHeight + row * tasks.DataGrid.RowHeight + tasks.DataGrid.RowHeight / 2);
                TaskItem item = tasks.DataGrid.GetItem(point) as TaskItem;
                if (item != null)
                    summaries.Add(item.Summary);
            }
            return summaries;
        }

        [Fact]
        public void ANewTaskShowsInTheTaskPane()
        {
            Folder folder = CalendarJobsTests.LocalFolder(SpecialFolderType.DefaultTasks);
            // Set up as in the calendar tests, so that the storage's notifications reach the pane.
            MailClient.UI.Marshaling.Initialize();
            using (Form host = new Form())
            {
                host.ClientSize = new Size(700, 400);
                controlTasks tasks = new controlTasks();
                tasks.Dock = DockStyle.Fill;
                host.Controls.Add(tasks);
                host.Show();
                tasks.Folder = folder;
                Application.DoEvents();

                formTask form = formTask.ShowTaskForm(folder, DateTime.Now);
                form.Controls["textSubject"].Text = "Write the report";
                ((Button)form.Controls["buttonSave"]).PerformClick();

                DateTime end = DateTime.UtcNow.AddSeconds(20);
                // After the save, the test polls for up to 20 seconds, pumping messages between
                // checks in case the pane updates through queued messages, and then makes the
                // final assert.
                while (!Listed(tasks).Contains("Write the report") && DateTime.UtcNow < end)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(50);
                }
                Assert.Contains("Write the report", Listed(tasks));
            }
        }
    }
}
