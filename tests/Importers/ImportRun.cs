using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using MailClient.Importers;
using MailClient.Storage.Application;
using Xunit;

namespace MailClient.Tests.Importers
{
    /// <summary>
    /// Makes the program's importers (internal classes) and runs them as formProgress does.
    /// </summary>
    internal static class ImportRun
    {
        public static IImporterJob Create(string typeName, params object[] args)
        {
            Type type = typeof(IImporterJob).Assembly.GetType(typeName, true);
            return (IImporterJob)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);
        }

        /// <summary>
        /// Runs the job on a BackgroundWorker that reports progress and can be cancelled, and
        /// waits for it to end; the job must end neither cancelled nor with an error.
        /// </summary>
        public static void Run(IImporterJob job)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += job.ImportDataWorker;
            RunWorkerCompletedEventArgs result = null;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                worker.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
                {
                    result = e;
                    done.Set();
                };
                worker.RunWorkerAsync();
                Assert.True(done.WaitOne(TimeSpan.FromSeconds(60)), job.Name + " did not end.");
            }
            if (result.Error != null)
                throw new Xunit.Sdk.XunitException(job.Name + " failed: " + result.Error);
            Assert.False(result.Cancelled, job.Name + " was cancelled.");
        }

        /// <summary>
        /// The subfolder of a folder with the given name.
        /// </summary>
        public static Folder Sub(Folder folder, string name)
        {
            return folder.Subfolders.Single(f => f.Name == name);
        }
    }
}
