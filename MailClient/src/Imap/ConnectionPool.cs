/*
 * Hands out IMAP connections keyed by folder; the account folder stands for store-level work,
 * which any live connection can serve. Acquiring picks or creates an entry under the pool lock and
 * counts the use, then connects and selects the folder while holding only the entry. Releasing
 * decrements the count, and at zero it keeps at most one connection pooled and closes the others.
 * CloseConnections empties the pool and blocks any later acquire.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using MailClient.Storage.Application;
using MailClient.Resources.Protocols;

namespace MailClient.Imap
{
    internal sealed class ConnectionPool : IDisposable
    {
        private readonly ImapAccount account;
        private readonly Dictionary<Folder, ConnectionPoolEntry> connectionPool;
        private readonly object connectionPoolLock;
        /// <summary>
        /// Set only by CloseConnections; once it is set, every acquire throws.
        /// </summary>
        private bool noNewConnections;

        public ConnectionPool(ImapAccount account)
        {
            this.account = account;
            this.connectionPoolLock = new object();
            this.connectionPool = new Dictionary<Folder, ConnectionPoolEntry>();
        }

        public void Dispose()
        {
            this.CloseConnections();
            GC.SuppressFinalize(this);
        }

        private ConnectionPoolEntry CreateNewConnection(Folder mailFolder)
        {
            ConnectionPoolEntry newConnection = new ConnectionPoolEntry(this.account);

            // An unexpected drop of a connection in idle use takes the whole account offline.
            // GoOffline runs on a thread-pool thread rather than inside the event handler.
            newConnection.Connection.Disconnected += delegate(object sender, Base.DisconnectEventArgs e)
            {
                if (!e.Deliberate && newConnection.IsIdle)
                {
                    ThreadPool.QueueUserWorkItem(delegate
                    {
                        this.account.GoOffline();
                    });
                }
            };

            return newConnection;
        }

        private ConnectionPoolEntry AcquireConnection(Folder mailFolder, bool idle)
        {
            ConnectionPoolEntry selectedConnection = null;

            lock (this.connectionPoolLock)
            {
                if (this.noNewConnections)
                {
                    throw new MailExceptions.AbortedException(Imap_base.ConnectionCouldNotBeCreated);
                }

                // Store-level work reuses the first live pooled entry, whatever folder it is filed
                // under. A new entry is created and filed under the account folder only when no
                // live entry exists.
                if (mailFolder == this.account.AccountFolder)
                {
                    foreach (KeyValuePair<Folder, ConnectionPoolEntry> pair in this.connectionPool)
                    {
                        if (!pair.Value.IsDead)
                        {
                            selectedConnection = pair.Value;
                            break;
                        }
                    }

                    if (selectedConnection == null)
                    {
                        selectedConnection = this.CreateNewConnection(mailFolder);
                        this.connectionPool[mailFolder] = selectedConnection;
                    }
                }
                else if (!this.connectionPool.TryGetValue(mailFolder, out selectedConnection) || selectedConnection.IsDead)
                {
                    // A folder without a live entry takes over a pooled account-level entry and
                    // refiles it under the folder key. If that entry is dead, a fresh connection
                    // is created instead.
                    if (this.connectionPool.TryGetValue(this.account.AccountFolder, out selectedConnection))
                    {
                        this.connectionPool.Remove(this.account.AccountFolder);
                        if (selectedConnection.IsDead)
                        {
                            selectedConnection = this.CreateNewConnection(mailFolder);
                        }
                    }
                    else
                    {
                        selectedConnection = this.CreateNewConnection(mailFolder);
                    }

                    this.connectionPool[mailFolder] = selectedConnection;
                }

                // The use is counted before the pool lock is dropped, so a release that runs at
                // the same time sees a nonzero count.
                selectedConnection.Acquire(idle);
            }

            // Connecting and selecting happen under the entry's own lock. Two callers sharing one
            // entry therefore take turns, while other folders are not held up by the pool lock.
            lock (selectedConnection)
            {
                try
                {
                    selectedConnection.Connect();

                    if (mailFolder != this.account.AccountFolder)
                    {
                        selectedConnection.SelectFolder(mailFolder);
                    }
                }
                catch
                {
                    // Undoes the counted use so a failed connect or select does not leave the
                    // count raised, then rethrows.
                    selectedConnection.Release(idle);
                    throw;
                }
            }

            return selectedConnection;
        }

        public ConnectionPoolEntry AcquireStoreConnection()
        {
            return this.AcquireConnection(this.account.AccountFolder, false);
        }

        public ConnectionPoolEntry AcquireFolderConnection(Folder mailFolder)
        {
            return this.AcquireConnection(mailFolder, false);
        }

        public ConnectionPoolEntry AcquireIdleConnection(Folder mailFolder)
        {
            return this.AcquireConnection(mailFolder, true);
        }

        private void ReleaseConnection(Folder mailFolder, ConnectionPoolEntry connection, bool idle)
        {
            bool close = false;

            lock (this.connectionPoolLock)
            {
                // Release returns the remaining use count. Only at zero is the entry unfiled, and
                // only if it is still the entry stored under that folder.
                if (connection.Release(idle) == 0)
                {
                    ConnectionPoolEntry pooled;
                    if (this.connectionPool.TryGetValue(mailFolder, out pooled) && pooled == connection)
                    {
                        this.connectionPool.Remove(mailFolder);
                    }
                    // A live entry is kept only if the pool is otherwise empty. For example,
                    // releasing the last user of folder A while folder B still has an entry closes
                    // A's connection.
                    if (!connection.IsDead && this.connectionPool.Count == 0)
                    {
                        this.connectionPool.Add(mailFolder, connection);
                    }
                    else
                    {
                        close = true;
                    }
                }
            }

            // Closing happens outside the pool lock, so a slow shutdown does not block other
            // acquires or releases.
            if (close)
            {
                connection.Close();
            }
        }

        public void ReleaseConnection(Folder mailFolder, ConnectionPoolEntry connection)
        {
            this.ReleaseConnection(mailFolder, connection, false);
        }

        public void ReleaseConnection(ConnectionPoolEntry connection)
        {
            // Uses the account folder as the key when the entry has no selected folder.
            this.ReleaseConnection(connection.ActiveFolder ?? this.account.AccountFolder, connection, false);
        }

        /// <summary>
        /// Does nothing if the folder has no entry; otherwise it releases the found entry with the
        /// idle flag set.
        /// </summary>
        public void ReleaseIdleConnection(Folder mailFolder)
        {
            ConnectionPoolEntry connection;
            bool found;

            lock (this.connectionPoolLock)
            {
                found = this.connectionPool.TryGetValue(mailFolder, out connection);
            }

            if (found)
            {
                this.ReleaseConnection(mailFolder, connection, true);
            }
        }

        public void CloseConnections()
        {
            List<ConnectionPoolEntry> connections;

            lock (this.connectionPoolLock)
            {
                // Copies the entries and sets the flag under the lock; the connections are closed
                // afterwards without holding it.
                connections = new List<ConnectionPoolEntry>(this.connectionPool.Values);
                this.connectionPool.Clear();
                this.noNewConnections = true;
            }

            foreach (ConnectionPoolEntry connection in connections)
            {
                connection.Close();
            }
        }
    }
}
