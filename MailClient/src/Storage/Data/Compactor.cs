using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.Threading;

namespace MailClient.Storage.Data
{
    /// <summary>
    /// Gives the free pages of the repositories' databases back to the file system. Repositories
    /// register themselves when they open and wake the compactor after each removal; a background
    /// thread then asks each of them for its free pages and compacts them incrementally.
    /// </summary>
    class Compactor
    {
        /// <summary>
        /// Time to wait after a wake before compacting, so that a burst of removals is compacted once.
        /// </summary>
        private const int DelayMilliseconds = 1000;

        private readonly List<IRepositoryBase> repositories = new List<IRepositoryBase>();
        private readonly AutoResetEvent wakeEvent = new AutoResetEvent(false);
        private Thread thread;

        /// <summary>
        /// Adds a repository to the ones that are compacted.
        /// </summary>
        public void Register(IRepositoryBase repository)
        {
            lock (repositories)
                repositories.Add(repository);
        }

        /// <summary>
        /// Removes a repository from the ones that are compacted.
        /// </summary>
        public void Unregister(IRepositoryBase repository)
        {
            lock (repositories)
                repositories.Remove(repository);
        }

        /// <summary>
        /// Asks for a compaction soon, on the compactor's own thread.
        /// </summary>
        public void Wake()
        {
            lock (repositories)
            {
                if (thread == null)
                {
                    thread = new Thread(Run);
                    thread.Name = "Database compactor";
                    thread.IsBackground = true;
                    thread.Priority = ThreadPriority.BelowNormal;
                    thread.Start();
                }
            }

            wakeEvent.Set();
        }

        private void Run()
        {
            while (true)
            {
                wakeEvent.WaitOne();
                Thread.Sleep(DelayMilliseconds);
                Compact();
            }
        }

        /// <summary>
        /// Compacts every registered repository that has free pages.
        /// </summary>
        private void Compact()
        {
            IRepositoryBase[] current;
            lock (repositories)
                current = repositories.ToArray();

            foreach (IRepositoryBase repository in current)
            {
                try
                {
                    long pages = repository.GetFreePageCount();
                    if (pages > 0)
                        repository.Compact(pages);
                }
                catch (ObjectDisposedException) { } // unloaded meanwhile
                catch (DbException ex)
                {
                    Trace.WriteLine("Compaction failed: " + ex.Message);
                }
            }
        }
    }
}
