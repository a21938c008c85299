using System;
using System.Windows.Forms;
using System.Threading;
using MailClient.Accounts;
using MailClient.Commands;
using MailClient.Storage;
using MailClient.Storage.Application.Mail;

namespace MailClient.Pop3
{
	/// <summary>
	/// POP3 account internals.
	/// </summary>
	public sealed class Pop3Account : IReceiveAccount<MailItem>, IAbortableAccount, IBindableAccount, IAccount
	{
		[NonSerialized]
		private IBindingAccount bindingAccount;

		/// <summary>
		/// Creates Pop3Account instance.
		/// </summary>
		internal Pop3Account(IPop3AccountConfiguration config)
		{
			this.config = config;
		}


		#region IReceiveAccount<MailItem> Members

		/// <summary>
		/// Receives new mail.
		/// </summary>
		/// <param name="receivedItem">Mail event handler.</param>
		public void Receive(EventHandler<ItemEventArgs<MailItem>> receivedItem)
		{
			// Synchronous receive with credentials built from the account configuration.
			this.Receive(receivedItem, null);
		}

		/// <summary>
		/// Receives new mail (asynchronously)
		/// </summary>
		/// <param name="receivedItem">Mail event handler.</param>
		public void ReceiveAsync(EventHandler<ItemEventArgs<MailItem>> receivedItem)
		{
			this.ReceiveAsync(receivedItem, null);
		}

		/// <summary>
		/// Receives new mail.
		/// </summary>
		/// <param name="receivedItem">New mail event handler.</param>
		/// <param name="credentials">Mail account credentials.</param>
		public void Receive(EventHandler<ItemEventArgs<MailItem>> receivedItem,
			Credentials credentials)
		{
			// Queues the command, then blocks until it finishes; if offline nothing is queued and
			// this returns at once.
			this.ReceiveAsync(receivedItem, credentials);

			// Volatile read of the current command; it may already have completed and cleared
			// itself to null.
			Pop3ReceiveCommand command = Interlocked.CompareExchange(
					ref this.receiveCommand,
					null, null
				);
			if (command != null)
			{
				command.Wait();
			}
		}

		/// <summary>
		/// Receives new mail (asynchronously)
		/// </summary>
		/// <param name="receivedItem">New mail event handler.</param>
		/// <param name="credentials">Mail account credentials.</param>
		public void ReceiveAsync(EventHandler<ItemEventArgs<MailItem>> receivedItem,
			Credentials credentials)
		{
			try
			{
				SynchronizationQueue queue = Interlocked.CompareExchange(
					ref this.synchronizationQueue,
					null, null);
				if (queue != null)
				{
					// A receive already in progress is not queued twice; the new handler is not
					// attached to it.
					if (this.receiveCommand != null)
					{
						return;
					}

					this.receiveCommand = new Pop3ReceiveCommand(
							this,
							credentials ?? new Credentials(this.POP3Configuration.AccountCredentialsModel == CredentialsModelTypes.UseBindingAccount && this.BindingAccount != null ? this.BindingAccount.Configuration : this.Configuration));
					this.receiveCommand.ReceivedMails += receivedItem;

					this.receiveCommand.Completed += receiveCommand_Completed;

					Pop3ReceiveCommand command = this.receiveCommand;
					try
					{
						queue.AddCommand(command);
					}
					catch (ObjectDisposedException)
					{
						// The command was never queued, so it will not complete and clear itself.
						Interlocked.CompareExchange(
							ref this.receiveCommand,
							null, command);
					}
				}
			}
			catch (ObjectDisposedException)
			{
			}
		}

		void receiveCommand_Completed(object sender, CompletionEventArgs e)
		{
			// Clears the field only if it still holds this command, so a newer command started
			// meanwhile is kept.
			Interlocked.CompareExchange(
				ref this.receiveCommand,
				null, (Pop3ReceiveCommand)sender);
		}

		#endregion


		/// <summary>
		/// Gets account configuration.
		/// </summary>
		public IAccountConfiguration Configuration
		{
			get { return this.config; }
		}

		/// <summary>
		/// Called when mail account is loaded.
		/// </summary>
		public void Load()
		{
		}

		/// <summary>
		/// Called when mail account is being unloaded.
		/// </summary>
		public void Unload()
		{
		}

		/// <summary>
		/// Called when user goes online
		/// </summary>
		public void GoOnline()
		{
			// Creating the queue is what enables receiving; ReceiveAsync does nothing while it is
			// null.
			lock (instanceLock)
			{
				if (this.synchronizationQueue == null)
				{
					this.synchronizationQueue = new SynchronizationQueue(this, "POP3");
				}
			}
		}

		/// <summary>
		/// Called when user goes offline
		/// </summary>
		public void GoOffline()
		{
			lock (instanceLock)
			{
				if (this.synchronizationQueue != null)
				{
					// Disposing the queue makes a concurrent ReceiveAsync throw
					// ObjectDisposedException, which it ignores.
					this.synchronizationQueue.Dispose();
					this.synchronizationQueue = null;
				}
			}
		}

		/// <summary>
		/// Gets readable account type e.g. IMAP, Exchange.
		/// </summary>
		public string ReadableAccountType
		{
			get { return "POP3"; }
		}

		/// <summary>
		/// Creates options control for POP3
		/// </summary>
		public OptionsControl CreateOptionsControl()
		{
			return new Pop3OptionsControl(this);
		}

		/// <summary>
		/// Gets whether account is enabled.
		/// </summary>
		public bool Enabled
		{
			get 
			{
				if (!this.Configuration.Enabled)
				{
					return false;
				}
				// A bound account is enabled only if its binding account is enabled too.
				return (this.BindingAccount == null || this.BindingAccount.Enabled);
			}
		}


		#region IAbortableAccount Members

		/// <summary>
		/// Aborts current operation.
		/// </summary>
		public void Abort()
		{
			// Copied to a local because Completed may null the field concurrently.
			Pop3ReceiveCommand command = this.receiveCommand;
			if (command != null)
			{
				command.Abort();
				command.Wait();
			}
		}

		/// <summary>
		/// Aborts current operation (asynchronously).
		/// </summary>
		public void AbortAsync()
		{
			Pop3ReceiveCommand command = this.receiveCommand;
			if (command != null)
			{
				command.Abort();
			}
		}

		#endregion


		#region IBindableAccount Members

		/// <summary>
		/// Gets or sets binding account.
		/// </summary>
		public IBindingAccount BindingAccount
		{
			get { return this.bindingAccount; }
			set { this.bindingAccount = value; }
		}

		/// <summary>
		/// Gets POP3 configuration.
		/// </summary>
		public IPop3AccountConfiguration POP3Configuration
		{
			get { return this.config; }
		}

		#endregion


		/// <summary>
		/// IReceiveAccount configuration.
		/// </summary>
		private IPop3AccountConfiguration config;

		/// <summary>
		/// A queue for synchronization.
		/// </summary>
		private SynchronizationQueue synchronizationQueue;

		/// <summary>
		/// Receive command.
		/// </summary>
		private Pop3ReceiveCommand receiveCommand;

		/// <summary>
		/// Lock object blocking multiple receive attempts.
		/// </summary>
		private object instanceLock = new object();

		/// <summary>
		/// Gets account name.
		/// </summary>
		/// <returns>Account name.</returns>
		public override string ToString()
		{
			return this.Configuration.AccountName;
		}
	}
}
