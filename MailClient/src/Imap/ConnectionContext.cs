using System;

namespace MailClient.Imap
{
	/// <summary>
	/// Connection context.
	/// </summary>
	internal class ConnectionContext : IDisposable
	{
		/// <summary>
		/// Gets IMAP account.
		/// </summary>
		public ImapAccount Account
		{
			get { return this.account; }
		}

		/// <summary>
		/// Gets connection.
		/// </summary>
		public Base.Connection Connection
		{
			get { return this.connection.Connection; }
		}

		/// <summary>
		/// Gets server capabilities.
		/// </summary>
		public ImapCapabilities Capabilities
		{
			get { return this.connection.Capabilities; }
		}

		/// <summary>
		/// Gets server type.
		/// </summary>
		public ImapServerType ServerType
		{
			get { return this.connection.ServerType; }
		}

		/// <summary>
		/// Creates ConnectionContext instance.
		/// </summary>
		/// <param name="account">IMAP account.</param>
		public ConnectionContext(ImapAccount account)
		{
			// The connection is taken from the pool at construction; Dispose must return it.
			this.account = account;
			this.connectionPool = account.ConnectionPool;
			this.connection = this.connectionPool.AcquireStoreConnection();
		}

		/// <summary>
		/// Creates ConnectionContext instance.
		/// </summary>
		/// <param name="account">IMAP account.</param>
		/// <param name="folder">Folder being synchronized.</param>
		public ConnectionContext(ImapAccount account, MailClient.Storage.Application.Folder folder)
		{
			this.folder = folder;
			this.account = account;
			this.connectionPool = account.ConnectionPool;
			// A folder context takes a folder-specific connection and must be released with the
			// same folder.
			this.connection = this.connectionPool.AcquireFolderConnection(folder);
		}

		/// <summary>
		/// Releases resource
		/// </summary>
		public void Dispose()
		{
			// Release goes through the overload matching how the connection was acquired.
			if (this.connection != null)
			{
				if (this.folder == null)
				{
					this.connectionPool.ReleaseConnection(this.connection);
				}
				else
				{
					this.connectionPool.ReleaseConnection(this.folder, this.connection);
				}
			}
			GC.SuppressFinalize(this);
		}


		/// <summary>
		/// IMAP account.
		/// </summary>
		private ImapAccount account;

		/// <summary>
		/// Folder being synchronized.
		/// </summary>
		private Storage.Application.Folder folder;

		/// <summary>
		/// Connection.
		/// </summary>
		private ConnectionPoolEntry connection;

		/// <summary>
		/// Connection pool.
		/// </summary>
		private ConnectionPool connectionPool;
	}
}
