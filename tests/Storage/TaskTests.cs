/*
 * Tests that a task stored in a local task folder keeps its fields and later edits across a
 * restart of the program. It also tests that completing a task twice leaves it complete. Store and
 * Check run in separate application domains on one profile, so Check sees only what was written to
 * disk.
 */
using System;
using System.Linq;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Task;
using Xunit;

namespace MailClient.Tests.Storage
{
    public class TaskTests
    {
        [Fact]
        public void TaskIsStoredCompletedAndKeptAfterReopening()
        {
            string profile = ProfileDomain.NewProfile();
            ProfileDomain.Run(profile, Store);
            ProfileDomain.Run(profile, Check);
        }

        private static void Store()
        {
            Folder folder = Local.Root.CreateFolder(new Folder(FolderType.Task, "Tasks"));

            TaskItem task = new TaskItem();
            task.Summary = "File the tax return";
            task.Start = new DateTime(2021, 6, 1, 9, 0, 0);
            task.End = new DateTime(2021, 6, 30, 17, 0, 0);
            folder.TaskItems.Add(task);

            // Changes to a stored task go to the repository.
            TaskItem stored = folder.TaskItems.Single();
            // These edits are made on the item read back from the folder after Add, and Check
            // shows they were saved without another Add.
            stored.PercentComplete = 50;
            stored.Description = "Receipts are in the blue box.";
        }

        private static void Check()
        {
            TaskItem task = Local.Get("Tasks").TaskItems.Single();
            Assert.Equal("File the tax return", task.Summary);
            Assert.Equal("Receipts are in the blue box.", task.Description);
            Assert.Equal(50, task.PercentComplete);
            // Start and End are compared exactly, so any loss of time precision on storage would
            // fail here.
            Assert.Equal(new DateTime(2021, 6, 1, 9, 0, 0), task.Start);
            Assert.Equal(new DateTime(2021, 6, 30, 17, 0, 0), task.End);
        }

        [Fact]
        public void MarkingADoneTaskDoneAgainKeepsItDone()
        {
            string profile = ProfileDomain.NewProfile();
            ProfileDomain.Run(profile, CompleteTwice);
        }

        private static void CompleteTwice()
        {
            // This task is never added to a folder, so the test exercises only the item's own
            // properties.
            TaskItem task = new TaskItem();
            task.Summary = "Pay the rent";

            task.IsCompleted = true;
            task.IsCompleted = true;

            Assert.True(task.IsCompleted);
            // Completing the task sets PercentComplete to 100, and the second assignment leaves
            // that value as it was.
            Assert.Equal(100, task.PercentComplete);
        }
    }
}
