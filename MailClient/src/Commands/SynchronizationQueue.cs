/*
 * Runs commands one at a time on a dedicated background thread started by the constructor.
 * AddCommand puts a command in a locked queue and signals an auto-reset event. The worker wakes,
 * drains the queue, and releases the lock while each command runs; a failed command aborts
 * everything still queued. Dispose marks the queue closed, aborts the running and pending
 * commands, signals the stop event, waits for the worker and then closes both events.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Security;

using Diag = System.Diagnostics.Debug;

using MailClient.Dialogs.Common;
using MailClient.Localization;
using MailClient.Utils;
using MailClient.Utils.UI;
using MailClient.Accounts;

namespace MailClient.Commands
{
    public sealed class SynchronizationQueue : IDisposable
    {
        private Thread workerThread;
        private volatile ManualResetEvent stopEvent;
        private volatile AutoResetEvent wakeupEvent;
        private volatile Queue<Command> commands;
        private WorkerStatus workerStatus;
        private volatile Command currentCommand;
        private bool isDisposed;

        #region Constructor, destructor, disposal

        public SynchronizationQueue(MailClient.Accounts.IAccount account, string name)              
        {
            workerThread = new Thread(ThreadWorker, 65536);
            if (account != null)
                workerThread.Name = string.Format("[{0}] {1} Synchronization Queue", account.Configuration.AccountName, name);
            else
                workerThread.Name = string.Format("{0} Synchronization Queue", name);
            wakeupEvent = new AutoResetEvent(false);
            stopEvent = new ManualResetEvent(false);
            commands = new Queue<Command>();
            workerStatus = new WorkerStatus(account);
            this.isDisposed = false;

            CultureChanger.Instance.AddThread(workerThread);
            workerThread.Start();
        }

        ~SynchronizationQueue()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Private methods
        private void Dispose(bool disposing)
        {
            Command currentWorkerCommand;
            // The worker holds this same lock between commands, so no command can be dequeued
            // between setting isDisposed and aborting the rest.
            lock (commands)
            {
                this.isDisposed = true;

                currentWorkerCommand = this.currentCommand;
                if (currentWorkerCommand != null)
                    currentWorkerCommand.Abort();
                
                stopEvent.Set();
                while (commands.Count > 0)
                    commands.Dequeue().Abort();
            }
            //allow the thread to end
            workerThread.Join(); 

            wakeupEvent.Close();
            stopEvent.Close();
        }
        #endregion

        public void AddCommand(Command command)
        {
            command.Enqueue();
            // On the worker thread itself, the command runs inline at once instead of waiting
            // behind the queue that same thread is draining.
            if (threadInstance == this)
            {
                command.Process(this.workerStatus);
            }
            else
            {
                lock (commands)
                {
                    if (this.isDisposed)
                        throw new ObjectDisposedException("SynchronizationQueue");
                    commands.Enqueue(command);
                }
                // Several adds before the worker wakes collapse into one signal, which is why the
                // worker empties the whole queue on each wakeup.
                wakeupEvent.Set();
            }
        }

        public int CommandCount
        {
            get { return commands.Count; }
        }

        public WorkerStatus Status
        {
            get { return workerStatus; }
        }
        /// <summary>
        /// Set only on the worker thread, so Current returns the queue that owns the calling thread
        /// and null on any other thread.
        /// </summary>
        [ThreadStatic]
        private static SynchronizationQueue threadInstance;
        public static SynchronizationQueue Current
        {
            get { return threadInstance; }
        }

        private void ThreadWorker(object threadData)
        {
            WaitHandle[] handles = new WaitHandle[] { wakeupEvent, stopEvent };

            workerStatus.AssociateThread();
            threadInstance = this;

            // WaitAny returns 0 for wakeupEvent and 1 for stopEvent; when both are set it reports
            // 0, hence the extra zero-timeout check of stopEvent below.
            while (WaitHandle.WaitAny(handles) == 0) // until wakeupEvent signaled
            {
                lock (commands)
                {
                    // we need to double check for the stopEvent
                    // to decrease the time to the actual stop
                    if (!stopEvent.WaitOne(0, false))
                    {
                        while (commands.Count > 0)
                        {
                            currentCommand = commands.Dequeue();
                            // The lock is released while the command runs so AddCommand and
                            // Dispose are not blocked; currentCommand is set first so Dispose can
                            // abort it.
                            Monitor.Exit(commands);

                            if (currentCommand.Process(workerStatus) == false) // if an error occurred
                            {
                                lock (commands)
                                    while (commands.Count > 0)
                                        commands.Dequeue().Abort();
                            }

                            Monitor.Enter(commands);
                            currentCommand = null;
                        }
                    }
                }
            }
        }
    }
}
