using System;
using System.Runtime.Remoting.Messaging;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Collections.Generic;
using System.Threading;
using MailClient.Utils;
using MailClient.Resources;
using Protocols = MailClient.Resources.Protocols;
using MailClient.Imap.Base;
using MailClient.Accounts;
using MailClient.UI;
using MailClient.UI.Controls;

namespace MailClient.Imap
{
	/// <summary>
	/// IMAP connection.
	/// </summary>
	internal class Connection : MailClient.Imap.Base.Connection
	{
		private ConnectionPool connectionPool;
		private ImapAccount account;
		private Synchronizer synchronizer;
		internal string activeFolder;
		private System.Threading.Timer idleTimer;
		private System.Threading.Timer noopTimer;
		internal int usageCount;
		private bool gotCapabilities;
		private ImapCapabilities capabilities;
		private ImapServerType serverType;
		private string urlMech;
		private string authUrl;
		private object selectLock;

		internal List<string> usageTracking = new List<string>();
		internal bool noReconnect;
		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="account">Account.</param>
		/// <param name="pool">Connection pool.</param>
		internal Connection(ImapAccount account, ConnectionPool pool)
		{
			connectionPool = pool;
			this.account = account;
			synchronizer = account.synchronizer;
			activeFolder = null;
			selectLock = new object();
			// Both handlers are attached before any command can run, so notifications and
			// disconnects from the first exchange are seen.
			Notification += new EventHandler<NotificationEventArgs>(Connection_Notification);
			Disconnected += new EventHandler<DisconnectEventArgs>(Connection_Disconnected);
			// Both timers start disarmed (-1, -1); RunCommand and RunCommandAsync arm them only
			// once a folder is selected.
			idleTimer = new System.Threading.Timer(new TimerCallback(IdleTimeout), this, -1, -1);
			noopTimer = new System.Threading.Timer(new TimerCallback(NoopTimeout), this, -1, -1);
		}

		/// <summary>
		/// Notification event handler.
		/// </summary>
		/// <param name="sender">The command whose response contains the notification.</param>
		/// <param name="e">Event arguments.</param>
		private void Connection_Notification(object sender, NotificationEventArgs e)
		{
			switch (e.Notification.Keyword)
			{

			case "ALERT":
				{
					GUIStatus.Instance.AddAction(Protocols.Imap_base.Alert, (e.Notification as AlertNotification).Message);
					break;
				}

			case "GENURLAUTH":
				{
					authUrl = (e.Notification as UrlAuthNotification).AuthorizedUrl;
					break;
				}

			case "CAPABILITY":
				{
					capabilities = (e.Notification as CapabilityNotification).Capabilities;
					// Reconnect checks this flag to skip an explicit CAPABILITY command when the
					// server has already announced its capabilities.
					gotCapabilities = true;
					break;
				}

			case "NAMESPACE":
				{
					NamespaceNotification notif = e.Notification as NamespaceNotification;
					// With no personal namespace reported, an empty-named namespace is stored so
					// Reconnect does not ask again.
					if (notif.PersonalNamespaces.Count > 0)
					{
						account.personalNamespace = notif.PersonalNamespaces[0];
					}
					else
					{
						account.personalNamespace = new NamespaceNotification.Namespace(string.Empty);
					}
					break;
				}

			case "OK":
				{
					OkNotification notif = e.Notification as OkNotification;
					// The mechanism name is the second space-separated token; AuthenticateUri
					// falls back to INTERNAL when none was announced.
					if (notif.ResponseText.StartsWith("URLMECH ", StringComparison.InvariantCulture))
					{
						urlMech = notif.ResponseText.Split(' ')[1];
					}
					break;
				}

			}
			
			// Every notification is forwarded, including the keywords handled above, together with
			// the folder active when it arrived.
			synchronizer.ImapNotification(activeFolder, sender, e);
		}

		/// <summary>
		/// Disconnected event handler.
		/// </summary>
		/// <param name="sender">Ignored object.</param>
		/// <param name="e">Disconnect event args.</param>
		private void Connection_Disconnected(object sender, DisconnectEventArgs e)
		{
			// Disarming the timers stops keep-alive callbacks from running against a dropped link.
			idleTimer.Change(-1, -1);
			noopTimer.Change(-1, -1);
			if (activeFolder != null)
			{
				synchronizer.AfterClose(activeFolder, false);
			}
		}

		/// <summary>
		/// Acquires the IMAP connection for an operation.
		/// </summary>
		/// <param name="handle">Unique identifier of the connection.</param>
		/// <returns>Number of the operations that still use the connection.</returns>
		internal int Acquire(out string handle)
		{
			// The stack trace serves as the handle, so usageTracking records which call site is
			// holding the connection.
			handle = Environment.StackTrace;
			// Only the first user reconnects; if that fails the count is rolled back so the next
			// Acquire retries.
			if (usageCount++ == 0)
			{
				try
				{
					if (ConnectionState == ConnectionState.Disconnected)
					{
						Reconnect();
					}
				}
				catch
				{
					usageCount--;
					throw;
				}
			}

			usageTracking.Add(handle);
			return usageCount;
		}

		/// <summary>
		/// Releases an IMAP connection from its operation.
		/// </summary>
		/// <param name="handle">Unique identifier of the connection.</param>
		/// <returns>Number of the operations that still use the connection.</returns>
		internal int Release(string handle)
		{
			usageTracking.Remove(handle);
			return --usageCount;
		}

		/// <summary>
		/// Closes the connection.
		/// </summary>
		public void Close()
		{
			// Set before closing so a later Reconnect throws instead of opening the connection
			// again.
			noReconnect = true;
			base.Close();
			noopTimer.Dispose();
			idleTimer.Dispose();
		}

		/// <summary>
		/// Closes the active folder.
		/// </summary>
		public void CloseFolder()
		{
			lock (selectLock)
			{
				BasicResponse response;
				if (activeFolder == null)
				{
					return;
				}

				if (ConnectionState == ConnectionState.Authenticated)
				{
					if (capabilities.HasCapability(ImapCapabilities.BasicCapabilities.Unselect))
					{
						using (Command cmd = new Command("UNSELECT"))
						{
							response = base.RunCommand(cmd);
						}
					}
					else
					{
						// Without UNSELECT, the folder is reopened read-only with EXAMINE before
						// CLOSE, so CLOSE does not expunge deleted messages.
						Command cmd = new Command("EXAMINE", new FolderNameParameter(activeFolder));
						using (cmd)
						{
							response = base.RunCommand(cmd);
						}
						if (response.Status == "OK")
						{
							using (Command cmd2 = new Command("CLOSE"))
							{
								response = base.RunCommand(cmd2);
							}
						}
					}

					// activeFolder is cleared only on success; after a failure the folder is still
					// treated as selected.
					if (response.Status == "OK")
					{
						synchronizer.AfterClose(activeFolder, false);
						activeFolder = null;
					}
				}
			}
		}

		/// <summary>
		/// Selects a folder on the connection for operation.
		/// </summary>
		/// <param name="value">Name of the folder.</param>
		public void SelectFolder(string value)
		{
			lock (selectLock)
			{
				string oldActiveFolder = activeFolder;

				if (activeFolder == value)
				{
					return;
				}

				// When not authenticated, Reconnect selects the new folder itself because
				// activeFolder is set first; a failure restores the old value.
				if (ConnectionState != ConnectionState.Authenticated)
				{
					try
					{
						activeFolder = value;
						Reconnect();
						return;
					}
					catch
					{
						activeFolder = oldActiveFolder;
						throw;
					}
				}

				synchronizer.BeforeSelect(value);
				activeFolder = value;
				BasicResponse response;
				if (capabilities.HasCapability(ImapCapabilities.BasicCapabilities.CondStore))
				{
					Command cmd = new Command("SELECT", new FolderNameParameter(value), "(CONDSTORE)");
					using (cmd)
					{
						response = base.RunCommand(cmd);
					}
				}
				else
				{
					Command cmd = new Command("SELECT", new FolderNameParameter(value));
					using (cmd)
					{
						response = base.RunCommand(cmd);
					}
				}

				// On failure activeFolder is cleared, because the server then has no mailbox
				// selected; BeforeSelect has already run and is not paired with AfterSelect.
				if (response.Status != "OK")
				{
					activeFolder = null;
					throw new FolderOpenException(account, response.Message);
				}

				synchronizer.AfterSelect(activeFolder);
			}
		}

		/// <summary>
		/// Authenticates a URI.
		/// </summary>
		/// <param name="uri">URI to authenticate.</param>
		/// <returns>An authenticated URI. If the URI couldn't be authenticated, the original URI is returned.</returns>
		public Uri AuthenticateUri(Uri uri)
		{
			if (capabilities.HasCapability(ImapCapabilities.BasicCapabilities.UrlAuth))
			{
				if (urlMech == null)
				{
					urlMech = "INTERNAL";
				}
				// authUrl is filled by the GENURLAUTH notification handler while this command
				// runs, so it is read only after an OK.
				BasicResponse resp = RunCommand(
				                    	"GENURLAUTH",
				                    	new QuotedParameter(uri + ";urlauth=submit+" + account.Configuration.Username),
				                    	urlMech);
				if (resp.Status == "OK")
				{
					return new ImapUrl(authUrl);
				}
			}
			return uri;
		}

		/// <summary>
		/// Timer callback for querying the connection to keep it alive.
		/// </summary>
		/// <param name="state">The connection itself.</param>
		private void NoopTimeout(object state)
		{
			try
			{
				Connection connection = (Connection)state;
				// A CompareExchange of 0 with 0 is an atomic read of usageCount; keep-alive runs
				// only while some operation holds the connection.
				if (Interlocked.CompareExchange(ref connection.usageCount, 0, 0) != 0)
				{
					base.RunCommand(new Command("NOOP"));
					if (capabilities.HasCapability(ImapCapabilities.BasicCapabilities.Idle))
					{
						connection.Idle();
						// With IDLE the next keep-alive is at 29 minutes (1,740,000 ms), just
						// under the usual 30-minute server timeout; without it, every 5 minutes.
						noopTimer.Change(29 * 60 * 1000, -1);
					}
					else
					{
						noopTimer.Change(5 * 60 * 1000, -1);
					}
				}
			}
			catch (System.Exception)
			{
			}
		}

		/// <summary>
		/// Timer callback for the idle command.
		/// </summary>
		/// <param name="state">The connection itself.</param>
		private void IdleTimeout(object state)
		{
			try
			{
				Connection connection = (Connection)state;
				if (Interlocked.CompareExchange(ref connection.usageCount, 0, 0) != 0)
				{
					connection.Idle();
				}
			}
			catch (System.Exception)
			{
			}
		}

		/// <summary>
		/// Authenticates the user on the server.
		/// </summary>
		private void Reconnect()
		{
			try
			{
				// Cleared so the CAPABILITY notification from the greeting or from the commands
				// below can be told apart from data left over from a previous link.
				gotCapabilities = false;
				if (ConnectionState == ConnectionState.Disconnected)
				{
					if (noReconnect)
					{
						throw new AbortedException(Protocols.Imap_base.ConnectionCouldNotBeCreated);
					}
					Open(
						account.IMAPConfiguration.Host,
						account.IMAPConfiguration.Port,
						account.IMAPConfiguration.SSL == TlsType.UseTlsOnSpecialPort
						);
				}

				BasicResponse resp;
				if (!gotCapabilities)
				{
					using (Command cmd = new Command("CAPABILITY"))
					{
						resp = base.RunCommand(cmd);
					}
				}

				// If TLS is required but the server offers no STARTTLS, the link is refused rather
				// than authenticating in clear.
				if (account.IMAPConfiguration.SSL == TlsType.UseTlsAlways
					&& !capabilities.HasCapability(ImapCapabilities.BasicCapabilities.StartTls))
				{
					throw new ConnectionException(
						account,
						Protocols.Imap_base.CanTStartSecuredCommunication
						);
				}

				if (account.IMAPConfiguration.SSL != TlsType.Unsecured
					&& account.IMAPConfiguration.SSL != TlsType.UseTlsOnSpecialPort
					&& capabilities.HasCapability(ImapCapabilities.BasicCapabilities.StartTls))
				{
					// Capabilities must be read again after STARTTLS, because servers may change
					// them once the link is secured.
					gotCapabilities = false;
					resp = StartTls(account.IMAPConfiguration.Host);
					if (resp.Status != "OK")
					{
						throw new ConnectionException(
							account,
							Protocols.Imap_base.CanTStartSecuredCommunication2,
							resp.Message
							);
					}
					if (!gotCapabilities)
					{
						using (Command cmd = new Command("CAPABILITY"))
						{
							resp = base.RunCommand(cmd);
						}
					}
				}

				if (ConnectionState == ConnectionState.NonAuthenticated)
				{
					Sasl.ISaslMechanism mechanism;
					var cred = account.Credentials;
					// The loop repeats while authentication fails and the user supplies new
					// credentials; with an empty password it only tries ANONYMOUS.
					do
					{
						resp = null;
						if (String.IsNullOrEmpty(cred.Password))
						{
							if (capabilities.AuthenticationSchemes.Contains("ANONYMOUS"))
							{
								mechanism = new Sasl.Mechanisms.Anonymous();
								resp = Authenticate(mechanism, cred);
							}
						}
						else
						{
							mechanism = Sasl.SaslFactory.GetMechanism(capabilities.AuthenticationSchemes);
							if (mechanism != null)
							{
								resp = Authenticate(mechanism, cred, capabilities.HasCapability(ImapCapabilities.BasicCapabilities.SaslIr));
							}
							// LOGIN is the fallback when no SASL mechanism matches or the server
							// rejects it with BAD; LOGINDISABLED ends the attempt.
							if (mechanism == null || resp.Status.Equals("BAD"))
							{
								if (!capabilities.HasCapability(ImapCapabilities.BasicCapabilities.LoginDisabled))
								{
									resp = Login(cred.UserName, cred.Password);
								}
								else
								{
									throw new AbortedException(Protocols.Imap_base.AuthenticationAborted);
								}
							}
						}
					} while ((resp == null || resp.Status != "OK") && cred.ReacquireCredentials(Protocols.Imap_base.IMAPAccount));
					if (resp == null || resp.Status != "OK")
					{
						throw new AbortedException(Protocols.Imap_base.AuthenticationAborted2);
					}
					// Credentials are saved only after a successful sign-in.
					if (cred.PasswordIsSet)
					{
						cred.UpdateConfiguration();
					}
				}

				if (capabilities.HasCapability(ImapCapabilities.BasicCapabilities.Id))
				{
					using (Command cmd = new Command("ID", new ListParameter(
						new QuotedParameter("name"), new QuotedParameter(Application.ProductName),
						new QuotedParameter("version"), new QuotedParameter(Application.ProductVersion))))
					{
						base.RunCommand(cmd);
					}
				}

				if (account.personalNamespace == null)
				{
					if (capabilities.HasCapability(ImapCapabilities.BasicCapabilities.Namespace))
					{
						using (Command cmd = new NamespaceCommand())
						{
							base.RunCommand(cmd);
						}
					}
					else
					{
						account.personalNamespace = new NamespaceNotification.Namespace(string.Empty);
					}
				}

				if (GreetingsLine.StartsWith("* OK Gimap", StringComparison.OrdinalIgnoreCase))
				{
					serverType = ImapServerType.Gimap; // GMail
				}
				else if (GreetingsLine.StartsWith("* OK AVM KEN!4 ", StringComparison.OrdinalIgnoreCase))
				{
					// Fritz! Box Fon WLAN
					serverType = ImapServerType.Ken4;
				}

				// After reconnecting, the previously active folder is selected again so callers
				// keep the folder they expected.
				if (activeFolder != null)
				{
					synchronizer.BeforeSelect(activeFolder);
					using (Command cmd = new Command("SELECT", new FolderNameParameter(activeFolder)))
					{
						resp = base.RunCommand(cmd);
					}
					if (resp.Status != "OK")
					{
						throw new ConnectionException(
							account,
							Protocols.Imap_base.CanTSelectMailboxAfter,
							resp.Message
							);
					}
					synchronizer.AfterSelect(activeFolder);
				}
			}
			catch (System.Exception ex)
			{
				// Any failure closes the link; mail exceptions pass through unchanged and other
				// errors are wrapped as ConnectionException.
				base.Close();
				if (ex is MailExceptions.AbortedException || ex is MailExceptions.ConnectionException)
				{
					throw;
				}

				throw new ConnectionException(
					account,
					ex.Message
					);
			}
		}

		/// <summary>
		/// Executes a new command on the connection.
		/// </summary>
		/// <param name="name">The command name.</param>
		/// <param name="parameters">The list of command parameters..</param>
		/// <returns>Command response.</returns>
		public BasicResponse RunCommand(string name, params object[] parameters)
		{
			using (Command command = new Command(name, parameters))
			{
				return RunCommand(command);
			}
		}

		/// <summary>
		/// Executes a new command on the connection.
		/// </summary>
		/// <param name="name">The command name.</param>
		/// <param name="callback">The callback that process data after each command.</param>
		/// <param name="parameters">The list of command parameters.</param>
		/// <returns>Command response.</returns>
		public BasicResponse RunCommand(string name, Command.CallbackProc callback, params object[] parameters)
		{
			using (Command command = new Command(name, callback, parameters))
			{
				return RunCommand(command);
			}
		}

		/// <summary>
		/// Executes a command on the connection.
		/// </summary>
		/// <param name="command">The command to run.</param>
		/// <returns>Command response.</returns>
		public BasicResponse RunCommand(Command command)
		{
			try
			{
				// Timers are disarmed for the whole command so an IDLE or NOOP cannot interleave
				// with it.
				idleTimer.Change(-1, -1);
				noopTimer.Change(-1, -1);
				if (ConnectionState != ConnectionState.Authenticated)
				{
					Reconnect();
				}

				return base.RunCommand(command);
			}
			catch (System.Exception e)
			{
				if (e is MailExceptions.AbortedException || e is MailExceptions.ConnectionException)
				{
					throw;
				}

				throw new OperationException(
					account,
					Protocols.Imap_base.FailedWhenRunningCommand,
					e.Message
					);
			}
			finally
			{
				// Timers are re-armed only with a selected folder; IDLE starts 3 seconds after the
				// last command.
				if (ConnectionState == ConnectionState.Authenticated && activeFolder != null)
				{
					if (capabilities.HasCapability(ImapCapabilities.BasicCapabilities.Idle))
					{
						idleTimer.Change(3000, -1);
						noopTimer.Change(29 * 60 * 1000, -1);
					}
					else
					{
						noopTimer.Change(5 * 60 * 1000, -1);
					}
				}
			}
		}

		/// <summary>
		/// Executes a command on the connection. 
		///  Any errors during the command are handled with the ExceptionThrown event, if it exists.
		///  Otherwise, the exception is thrown to the calling code.
		/// </summary>
		/// <param name="command">The command to run.</param>
		public void RunCommandAsync(Command command)
		{
			try
			{
				try
				{
					// Same timer handling as RunCommand, applied to the asynchronous send.
					idleTimer.Change(-1, -1);
					noopTimer.Change(-1, -1);
					if (ConnectionState != ConnectionState.Authenticated)
					{
						Reconnect();
					}

					base.RunCommandAsync(command);
				}
				catch (System.Exception e)
				{
					if (e is MailExceptions.AbortedException || e is MailExceptions.ConnectionException)
					{
						throw;
					}

					throw new OperationException(
						account,
						Protocols.Imap_base.FailedWhenRunningCommand2,
						e.Message
						);
				}
			}
			finally
			{
				if (ConnectionState == ConnectionState.Authenticated && activeFolder != null)
				{
					if (capabilities.HasCapability(ImapCapabilities.BasicCapabilities.Idle))
					{
						idleTimer.Change(3000, -1);
						noopTimer.Change(29 * 60 * 1000, -1);
					}
					else
					{
						noopTimer.Change(5 * 60 * 1000, -1);
					}
				}
			}
		}

		/// <summary>
		/// Gets the server capabilities.
		/// </summary>
		public ImapCapabilities Capabilities
		{
			get { return capabilities; }
		}

		/// <summary>
		/// Gets the type of server. This is not a standard information, just some live observations.
		/// </summary>
		public ImapServerType ServerType
		{
			get { return serverType; }
		}
	}
}
