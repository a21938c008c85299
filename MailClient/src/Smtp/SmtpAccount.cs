/*
 * Sends mail items over SMTP through a SynchronizationQueue that exists only between GoOnline and
 * GoOffline. At most one SmtpSendCommand is tracked at a time, in sendCommand. SendAsync installs
 * it with a compare-exchange, its Completed handler clears it, and Send and Abort wait on or
 * cancel whatever command that field holds. Sends made while offline do nothing.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using MailClient.Accounts;
using MailClient.Commands;
using MailClient.Storage;
using MailClient.Storage.Application.Mail;
using MailItem=MailClient.Storage.Application.Mail.MailItem;

namespace MailClient.Smtp
{
	public sealed class SmtpAccount: ISendAccount<MailItem>, IBindableAccount, IAbortableAccount, IAccount
	{
		private IBindingAccount bindingAccount;

		private ISmtpAccountConfiguration config;
		private SynchronizationQueue synchronizationQueue;
		/// <summary>
		/// Holds the one pending send command, or null. It is changed only through Interlocked
		/// calls, so sends, completion and aborts on different threads see a consistent value.
		/// </summary>
		private SmtpSendCommand sendCommand = null;
		
		/// <summary>
		/// Guards creation and disposal of synchronizationQueue in GoOnline and GoOffline.
		/// </summary>
		private object instanceLock = new object();

		internal SmtpAccount(ISmtpAccountConfiguration config)
		{
			this.config = config;
		}

		public void Send(IEnumerable<MailItem> items, System.EventHandler<ItemEventArgs<MailItem>> sentItem)
		{
			this.Send(items, sentItem, null);
		}

		public void SendAsync(IEnumerable<MailItem> items, System.EventHandler<ItemEventArgs<MailItem>> sentItem)
		{
		    this.SendAsync(items, sentItem, null);
		}

		public void Send(IEnumerable<MailItem> items, System.EventHandler<ItemEventArgs<MailItem>> sentItem, Credentials credentials)
		{
			SendAsync(items, sentItem, credentials);

			// The compare-exchange with null only reads the field atomically. The command waited
			// on may come from an earlier send if this call's command was not installed.
			SmtpSendCommand tmpCommand = Interlocked.CompareExchange(ref sendCommand, null, null);
			if (tmpCommand != null)
			{
				tmpCommand.Wait();
			}
		}

		public void SendAsync(IEnumerable<MailItem> items, System.EventHandler<ItemEventArgs<MailItem>> sentItem, Credentials credentials)
		{
			try
			{
				// A null queue means the account is offline, and the send returns without doing
				// anything.
				SynchronizationQueue tmpQueue = Interlocked.CompareExchange(ref synchronizationQueue, null, null);
				if (tmpQueue!=null)
				{
					// Credentials fall back to the binding account's configuration only when the
					// model is UseBindingAccount and a binding account is set. Otherwise this
					// account's own configuration is used.
					SmtpSendCommand command = new SmtpSendCommand(this, credentials ?? new Credentials(config.AccountCredentialsModel == CredentialsModelTypes.UseBindingAccount && BindingAccount != null ? BindingAccount.Configuration : Configuration), items);
					command.SentMails += sentItem;
					command.Completed += sendCommand_Completed;
					// The command is stored and queued only if no send is pending. When one is
					// pending, this command is neither stored nor queued.
					if (Interlocked.CompareExchange(ref sendCommand, command, null) == null)
					{
						try
						{
							tmpQueue.AddCommand(command);
						}
						catch (ObjectDisposedException)
						{
							// Never queued, so it would never complete: aborting completes it, which
							// clears the field for later sends and releases a waiting Send.
							command.Abort();
						}
					}
				}
			}
			catch (ObjectDisposedException){}
		}

		void sendCommand_Completed(object sender, CompletionEventArgs e)
		{
			// Clears the field only if it still holds this command, so a late completion cannot
			// clear a newer pending send.
			Interlocked.CompareExchange(ref sendCommand, null, (SmtpSendCommand)sender);
		}

		public IAccountConfiguration Configuration
		{
			get { return config; }
		}

		public void Load()
		{
		}

		public void Unload()
		{
		}

		public void GoOnline()
		{
			lock (instanceLock)
			{
				if (this.synchronizationQueue == null)
				{
					this.synchronizationQueue = new SynchronizationQueue(this, "SMTP");
				}
			}
		}

		public void GoOffline()
		{
			lock (instanceLock)
			{
				if (this.synchronizationQueue != null)
				{
					this.synchronizationQueue.Dispose();
					this.synchronizationQueue = null;
				}
			}
		}

		public string ReadableAccountType
		{
			get { return "SMTP"; }
		}

		public MailClient.Accounts.OptionsControl CreateOptionsControl()
		{
			return new OptionsControl(this);
		}

		public bool Enabled
		{
			// An account with a binding account is enabled only when both it and its binding
			// account are enabled.
			get { return Configuration.Enabled && (BindingAccount == null || BindingAccount.Enabled); }
		}

		public IBindingAccount BindingAccount
		{
			get { return this.bindingAccount; }
			set { this.bindingAccount = value; }
		}

		public void Abort()
		{
			// Exchange takes the command out of the field so only one aborting caller gets it.
			// Abort then waits for the command to finish, while AbortAsync below does not.
			SmtpSendCommand tmpCommand = Interlocked.Exchange(ref sendCommand, null);
			if (tmpCommand != null)
			{
				tmpCommand.Abort();
				tmpCommand.Wait();
			}
		}

		public void AbortAsync()
		{
			SmtpSendCommand tmpCommand = Interlocked.Exchange(ref sendCommand, null);
			if (tmpCommand != null)
			{
				tmpCommand.Abort();
			}
		}

		public ISmtpAccountConfiguration SMTPConfiguration
		{
			get
			{
				return this.config;
			}
		}
		
		public override string ToString()
		{
			return this.Configuration.AccountName;
		}
	}
}
