/*
 * Holds one IMAP connection for an account and keeps it usable. Reconnect opens the socket,
 * negotiates TLS, authenticates and selects the last folder again, while SelectFolder and
 * CloseFolder move the session between mailboxes and report each step to the account's
 * synchronizer. Callers bracket their work with Acquire and Release, which return the number of
 * normal users plus one for an idle holder. When the normal count drops to zero while an idle
 * holder remains, two one-shot timers keep the session alive with IDLE or NOOP. Server
 * notifications update the capabilities and the account namespace, and a disconnect marks the
 * entry dead.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using MailClient.Accounts;
using MailClient.Commands;
using MailClient.Imap.Base;
using Command = MailClient.Imap.Base.Command;
using MailClient.Resources.Protocols;
using Sasl;
using Sasl.Mechanisms;
using MailClient.Storage.Application;
using MailClient.UI;

namespace MailClient.Imap
{
	class ConnectionPoolEntry
	{
		private Connection connection;

		private ImapAccount account;
		private Synchronizer synchronizer;

		/// <summary>
		/// Mailbox the session has selected, or null. A disconnect leaves it set so that Reconnect
		/// can select it again on the new session.
		/// </summary>
		private Folder activeFolder;

		private System.Threading.Timer idleTimer, noopTimer;

		/// <summary>
		/// isIdle is set by Acquire(true) and cleared by Release(true). isDead is set on disconnect
		/// and is never cleared here.
		/// </summary>
		private bool isIdle, isDead;

		/// <summary>
		/// Counts Acquire(false) calls not yet matched by Release(false). The timer callbacks act
		/// only while it is zero, and they read it with Thread.VolatileRead because they run on
		/// thread-pool threads.
		/// </summary>
		private int usageCount;

		/// <summary>
		/// Set by the CAPABILITY notification. Reconnect sends its own CAPABILITY command only
		/// while this is still false.
		/// </summary>
		private bool gotCapabilities;
		private ImapCapabilities capabilities;
		private ImapServerType serverType;

        /// <summary>
        /// Set by Close. Once it is true, Reconnect refuses to reopen the connection and the timer
        /// changes are skipped, because Close disposes both timers.
        /// </summary>
        internal bool noReconnect = false;

		#region CTOR

		internal ConnectionPoolEntry(ImapAccount account)
		{
			this.account = account;
			this.synchronizer = account.synchronizer;
			this.activeFolder = null;

			this.connection = new MailClient.Imap.Base.Connection();
			this.connection.Notification +=
				new EventHandler<NotificationEventArgs>(Connection_Notification);
			this.connection.Disconnected +=
				new EventHandler<DisconnectEventArgs>(Connection_Disconnected);

			// Both timers start disabled and use Timeout.Infinite as the period, so each firing
			// must be rearmed with an explicit Change.
			idleTimer = new System.Threading.Timer(
				new TimerCallback(IdleTimeout), this, Timeout.Infinite, Timeout.Infinite);

			noopTimer = new System.Threading.Timer(
				new TimerCallback(NoopTimeout), this, Timeout.Infinite, Timeout.Infinite);
		}

		#endregion

		/// <summary>
		/// Updates state from selected notifications, then forwards every notification with the
		/// current folder. Only the first personal namespace is stored, and an empty list leaves
		/// the account's namespace unchanged.
		/// </summary>
		void Connection_Notification(object sender, NotificationEventArgs e)
		{
			switch (e.Notification.Keyword)
			{
				case "ALERT":
					GUIStatus.Instance.AddAction(
						Imap_base.Alert,
						((AlertNotification)e.Notification).Message);
					break;
				case "CAPABILITY":
					this.capabilities = ((CapabilityNotification)e.Notification).Capabilities;
					this.gotCapabilities = true;
					break;
				case "NAMESPACE":
					NamespaceNotification nn = (NamespaceNotification)e.Notification;
					if (nn.PersonalNamespaces.Count > 0)
					{
						Interlocked.Exchange(
							ref account.personalNamespace, nn.PersonalNamespaces[0]);
					}
					break;
			}
			synchronizer.ImapNotification(activeFolder, sender, e);
		}

		void Connection_Disconnected(object sender, DisconnectEventArgs e)
		{
			isDead = true;

			if (!noReconnect)
				try
				{
					idleTimer.Change(Timeout.Infinite, Timeout.Infinite);
					noopTimer.Change(Timeout.Infinite, Timeout.Infinite);
				}
				catch (ObjectDisposedException) { }

			if (this.activeFolder != null)
			{
				synchronizer.AfterClose(this.activeFolder, false);
			}
		}

		/// <summary>
		/// An idle acquire only sets a flag, so several idle acquires still count as one. The first
		/// normal acquire stops any pending IDLE or NOOP. For example, one idle holder plus two
		/// normal acquires returns 3.
		/// </summary>
		internal int Acquire(bool idle)
		{
			if (idle)
			{
				isIdle = true;
			}
			else
			{
				if ((usageCount += 1) == 1)
				{
					try
					{
						idleTimer.Change(Timeout.Infinite, Timeout.Infinite);
						noopTimer.Change(Timeout.Infinite, Timeout.Infinite);
					}
					catch
					{
						// Undoes the increment so that a failed timer change does not leave the
						// entry counted as busy.
						usageCount -= 1;
						throw;
					}
				}
			}
			return usageCount + (isIdle ? 1 : 0);
		}

		/// <summary>
		/// When the last normal user leaves, timers are armed only if an idle holder remains, the
		/// session is authenticated and a folder is selected. Releasing the idle holder cancels
		/// both timers.
		/// </summary>
		internal int Release(bool idle)
		{
			if (!idle)
			{
				if ((usageCount -= 1) == 0)
				{
					if (isIdle && !noReconnect && connection.ConnectionState == ConnectionState.Authenticated
						&& activeFolder != null)
					{
						if (capabilities.HasCapability(ImapCapabilities.BasicCapabilities.Idle))
						{
							idleTimer.Change(3000, Timeout.Infinite); // wait for 3 seconds before doing idle
							noopTimer.Change(29 * 60 * 1000, Timeout.Infinite); // wait for imap idle timeout to restart idle in 29 mins
						}
						else
						{
							noopTimer.Change(5 * 60 * 1000, Timeout.Infinite); // wait for session timeout, which could be 30 minutes by IMAP server specs, but anyway 5 mins, to do noop
						}
					}
				}
			}
			else
			{
				isIdle = false;

				if (!noReconnect)
				{
					idleTimer.Change(Timeout.Infinite, Timeout.Infinite);
					noopTimer.Change(Timeout.Infinite, Timeout.Infinite);
				}
			}
			return usageCount + (isIdle ? 1 : 0);
		}

		/// <summary>
		/// noReconnect is set first so that a Disconnected event raised during the close skips the
		/// timers, which are disposed right after.
		/// </summary>
		public void Close()
		{
            noReconnect = true;
			connection.Close();
			noopTimer.Dispose();
			idleTimer.Dispose();
		}

		public void Connect()
		{
			if (connection.ConnectionState == ConnectionState.Disconnected)
			{
				Reconnect();
			}
		}

		/// <summary>
		/// Selecting the folder that is already active returns without contacting the server. On
		/// failure no mailbox stays selected, and the previous folder is reported closed.
		/// </summary>
		public void SelectFolder(Folder value)
		{
			Folder oldValue = activeFolder;
			if (activeFolder == value) return;

			synchronizer.BeforeSelect(value);

			// activeFolder is set before SELECT so that notifications the server sends during the
			// select are tagged with the new folder. It is cleared on failure, because the server
			// then has no mailbox selected.
			activeFolder = value;

			String selectPath = Synchronizer.GetSelectPath(account, value);

			BasicResponse response;
			// When the server advertises CONDSTORE, the select also turns on modification
			// sequences for the mailbox.
			if (capabilities.HasCapability(ImapCapabilities.BasicCapabilities.CondStore))
			{
				using (Command comm = new Command(
					"SELECT",
					new FolderNameParameter(selectPath),
					"(CONDSTORE)"))
				{
					response = connection.RunCommand(comm);
				}
			}
			else
			{
				using (Command comm = new Command(
					"SELECT",
					new FolderNameParameter(selectPath)))
				{
					response = connection.RunCommand(comm);
				}
			}

			// A BYE status raises ConnectionException, and any other status that is not OK raises
			// FolderOpenException.
			if (response.Status != "OK")
			{
				activeFolder = null;
				if (oldValue != null)
				{
					synchronizer.AfterClose(oldValue, false);
				}

				if (response.Status == "BYE") // If we're disconnected (maybe lost connection)
				{
					throw new MailExceptions.ConnectionException(account,
						Imap_base.CannotChangeFolder, response.Message);
				}
				else
				{
					throw new FolderOpenException(account, response.Message);
				}
			}

			// On success, the old folder's close is reported after the new select.
			if (oldValue != null)
			{
				synchronizer.AfterClose(oldValue, false);
			}

			synchronizer.AfterSelect(activeFolder);
            // If only an idle holder remains, the new mailbox is watched at once instead of
            // waiting for a timer.
            if (usageCount == 0 && isIdle)
            {
                try
                {
                    if (capabilities.HasCapability(ImapCapabilities.BasicCapabilities.Idle))
                    {
                        connection.Idle();
                        noopTimer.Change(29 * 60 * 1000, Timeout.Infinite); // wait for imap idle timeout to restart idle in 29 mins
                    }
                    else
                    {
                        noopTimer.Change(5 * 60 * 1000, Timeout.Infinite); // wait for session timeout, which could be 30 minutes by IMAP server specs, but anyway 5 mins, to do noop
                    }
                }
                catch (ObjectDisposedException) { }
            }
		}

		/// <summary>
		/// Runs only while authenticated. If the server's answer is not OK, activeFolder stays set.
		/// </summary>
		public void CloseFolder()
		{
			if (activeFolder == null) return;

			if (connection.ConnectionState == ConnectionState.Authenticated)
			{
				BasicResponse response;
				if (capabilities.HasCapability(ImapCapabilities.BasicCapabilities.Unselect))
				{
					using (Command comm = new Command("UNSELECT"))
					{
						response = connection.RunCommand(comm);
					}
				}
				else
				{
					// Without UNSELECT, the mailbox is first reopened read-only with EXAMINE,
					// because CLOSE on a read-only mailbox does not expunge deleted messages.
					String selectPath = Synchronizer.GetSelectPath(account, activeFolder);
					using (Command comm = new Command(
						"EXAMINE",
						new FolderNameParameter(selectPath)))
					{
						response = connection.RunCommand(comm);
					}

					if (response.Status == "OK")
					{
						using (Command comm = new Command("CLOSE"))
						{
							response = connection.RunCommand(comm);
						}
					}
				}

				if (response.Status == "OK")
				{
					synchronizer.AfterClose(activeFolder, false);
					activeFolder = null;
				}
			}
		}

		/// <summary>
		/// Sends NOOP and then rearms the timer in the same way Release does.
		/// ObjectDisposedException is caught because Close may dispose the timer while this
		/// callback runs.
		/// </summary>
		private void NoopTimeout(object state)
		{
			try
			{
				if (isIdle && Thread.VolatileRead(ref usageCount) == 0)
				{
					connection.RunCommand(new Command("NOOP"));
                    if (!noReconnect)
                    {
                        if (capabilities.HasCapability(ImapCapabilities.BasicCapabilities.Idle))
                        {
                            connection.Idle();
                            noopTimer.Change(29 * 60 * 1000, Timeout.Infinite); // wait for imap idle timeout to restart idle in 29 mins
                        }
                        else
                        {
                            noopTimer.Change(5 * 60 * 1000, Timeout.Infinite); // wait for session timeout, which could be 30 minutes by IMAP server specs, but anyway 5 mins, to do noop
                        }
                    }
				}
			}
			catch (ObjectDisposedException) { }
		}

		/// <summary>
		/// Enters IDLE only if no normal user has acquired the connection since Release armed the
		/// timer.
		/// </summary>
		private void IdleTimeout(object state)
		{
			if (isIdle && Thread.VolatileRead(ref usageCount) == 0)
			{
			    connection.Idle();
			}
		}

		/// <summary>
		/// The steps run in order: open, capabilities, optional STARTTLS, ID, authentication,
		/// namespace, server type, then selecting the folder again. Any failure closes the
		/// connection. AbortedException and ConnectionException pass through, and other exceptions
		/// are wrapped in ConnectionException.
		/// </summary>
		internal void Reconnect()
		{
			Command comm;
			BasicResponse response;
			WaitCallback callBack = null;

			try
			{
				// Cleared so that only a CAPABILITY notification from this session can skip the
				// explicit command.
				gotCapabilities = false;

				if (connection.ConnectionState == ConnectionState.Disconnected)
				{
					if (noReconnect)
					{
						throw new MailExceptions.AbortedException(
							Imap_base.ConnectionCouldNotBeCreated);
					}

					try
					{
						connection.Open(
							account.IMAPConfiguration.Host,
							account.IMAPConfiguration.Port,
							account.IMAPConfiguration.SSL == TlsType.UseTlsOnSpecialPort);
					}
					catch (System.Net.Sockets.SocketException)
					{
						// The account is taken offline on the thread pool, and the exception is
						// rethrown. The outer handler then wraps it in ConnectionException.
						if (callBack == null) callBack = delegate(object a)
						{
							account.GoOffline();
						};

						ThreadPool.QueueUserWorkItem(callBack);
						throw;
					}
				}

				if (!gotCapabilities)
				{
					using (comm = new Command("CAPABILITY"))
					{
						response = connection.RunCommand(comm);
					}
				}

				// With UseTlsAlways, a server that does not offer STARTTLS is rejected before any
				// credentials are sent.
				if (account.IMAPConfiguration.SSL == TlsType.UseTlsAlways &&
					!capabilities.HasCapability(ImapCapabilities.BasicCapabilities.StartTls))
				{
					throw new MailExceptions.ConnectionException(
						account, Imap_base.CanTStartSecuredCommunication);
				}

				if (account.IMAPConfiguration.SSL != TlsType.NoTls &&
					account.IMAPConfiguration.SSL != TlsType.UseTlsOnSpecialPort &&
					capabilities.HasCapability(ImapCapabilities.BasicCapabilities.StartTls))
				{
					// Capabilities from before TLS are discarded, and CAPABILITY is asked again
					// unless the server announced them during STARTTLS.
					gotCapabilities = false;
					response = connection.StartTls(account.IMAPConfiguration.Host);
					if (response.Status != "OK")
					{
						throw new MailExceptions.ConnectionException(
							account, Imap_base.CanTStartSecuredCommunication2, response.Message);
					}
					if (!gotCapabilities) {
						using (comm = new Command("CAPABILITY")) {
							response = connection.RunCommand(comm);
						}
					}
				}

				if (capabilities.HasCapability(ImapCapabilities.BasicCapabilities.Id))
				{ 
					comm = new Command("ID",
						new ListParameter(
							new QuotedParameter("name"), new QuotedParameter(Application.ProductName),
							new QuotedParameter("version"), new QuotedParameter(Application.ProductVersion),
							new QuotedParameter("GUID"), new QuotedParameter("1")
						)
					);
					using (comm)
					{ 
						connection.RunCommand(comm); 
					}
				}
				
				if (connection.ConnectionState == ConnectionState.NonAuthenticated)
				{
					Credentials cred = account.Credentials;
					WorkerStatus status;
					do
					{
						response = null;

						// With no password, only ANONYMOUS is tried, and only if it is advertised.
						// Otherwise response stays null and the loop asks for credentials again.
						if (String.IsNullOrEmpty(cred.Password))
						{
							if (this.capabilities.AuthenticationSchemes.Contains("ANONYMOUS"))
							{
								ISaslMechanism mech = new Anonymous();
								response = connection.Authenticate(mech, cred);
							}
						}
						else
						{
							ISaslMechanism mech = SaslFactory.GetMechanism(capabilities.AuthenticationSchemes);
							if (mech != null)
							{
								response = connection.Authenticate(
									mech, cred,
									capabilities.HasCapability(
									ImapCapabilities.BasicCapabilities.SaslIr));
							}

							// Falls back to LOGIN when no SASL mechanism matches or the exchange
							// ends in BAD. If the server advertises LOGINDISABLED, this case
							// aborts instead.
							if (mech == null || response.Status.Equals("BAD"))
							{
								if (!capabilities.HasCapability(ImapCapabilities.BasicCapabilities.LoginDisabled))
								{
									response = connection.Login(
										cred.UserName, cred.Password);	
								}
								else
								{
									throw new MailExceptions.AbortedException(Imap_base.AuthenticationAborted);
								}
							}
						}
						if (response != null && response.Status == "OK") break;
						// A connection that dropped (or was closed) is no reason to ask for the password.
						if (response != null && response.Status == "BYE")
						{
							throw new MailExceptions.ConnectionException(account,
								Imap_base.ConnectionCouldNotBeCreated, response.Message);
						}

                        // Asking for credentials again needs the WorkerStatus bound to the current
                        // thread. So a Reconnect whose first attempt fails must run on such a
                        // thread.
                        status = WorkerStatus.ThreadInstance;
                        if (status == null) throw new InvalidOperationException(
                            "Reconnect attempted on thread without bound WorkerStatus");
                    } while (cred.ReacquireCredentials(status,
						Imap_base.IMAPAccount));

					if (response == null || response.Status != "OK")
					{
						throw new MailExceptions.AbortedException(Imap_base.AuthenticationAborted2);
					}

					// Credentials are written back only after a successful login.
					if (cred.PasswordIsSet) cred.UpdateConfiguration();
				}
				
				// A CompareExchange with null on both sides is an atomic read. The NAMESPACE reply
				// fills the namespace through the notification handler, and the second
				// CompareExchange installs an empty namespace only if none arrived.
				if (Interlocked.CompareExchange(ref account.personalNamespace, null, null) == 
					null)
				{
					if (capabilities.HasCapability(
						ImapCapabilities.BasicCapabilities.Namespace))
					{
						using (comm = new NamespaceCommand())
						{
							connection.RunCommand(comm);
						}
					}

					Interlocked.CompareExchange(
						ref account.personalNamespace,
						new NamespaceNotification.Namespace(String.Empty), null);
				}

				// Three server types are recognized by greeting prefix, ignoring case. Any other
				// greeting leaves serverType unchanged.
				if (connection.GreetingsLine.StartsWith("* OK Gimap",
					StringComparison.OrdinalIgnoreCase)) serverType = ImapServerType.Gimap;
				else if 
					(connection.GreetingsLine.StartsWith("* OK AVM KEN!4 ",
					StringComparison.OrdinalIgnoreCase)) serverType = ImapServerType.Ken4;
				else if
					(connection.GreetingsLine.StartsWith("* OK IMAP Module of ArGoSoft Mail Server Pro ",
					StringComparison.OrdinalIgnoreCase)) serverType = ImapServerType.ArGoSoftPro;
				
				// After a dropped session, the folder selected before is selected again without
				// CONDSTORE. A failure here aborts the whole reconnect.
				if (this.activeFolder != null)
				{
					String selectPath = activeFolder == null
						? null
						: Synchronizer.GetSelectPath(account, activeFolder);
					synchronizer.BeforeSelect(this.activeFolder);
					using (comm = new Command(
						"SELECT",
						new FolderNameParameter(selectPath)))
					{
						response = connection.RunCommand(comm);
					}
					if (response.Status != "OK")
					{
						throw new MailExceptions.ConnectionException(
							account, Imap_base.CanTSelectMailboxAfter,response.Message);
					}
					synchronizer.AfterSelect(this.activeFolder);
				}
			}
			catch (Exception ex)
			{
				connection.Close();
				if (ex is MailExceptions.AbortedException ||
					ex is MailExceptions.ConnectionException)
				{
					throw;
				}
				else
				{
					throw new MailExceptions.ConnectionException(account, ex.Message);
				}
			}
		}

		public Connection Connection { get { return connection; } }

		public bool IsIdle { get { return isIdle; } }
		public bool IsDead { get { return isDead; } }

		public ImapCapabilities Capabilities { get { return capabilities; } }        
		public ImapServerType ServerType { get { return serverType; } }

		public Folder ActiveFolder { get { return activeFolder; } }
	}
}
