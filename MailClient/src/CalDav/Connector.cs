using System;
using System.Net;
using MailClient.Accounts;
using MailClient.CalDav.ProtocolCommands;
using MailClient.Commands;
using MailClient.Utils;

namespace MailClient.CalDav
{
	/// <summary>
	/// Sends the protocol commands of one CalDAV account over HTTP with the account's
	/// credentials. An error status is handed to the command's response like any other; a
	/// refused login asks the user for new credentials and sends the command again.
	/// </summary>
	internal class Connector
	{
		private CalDavAccount account;

		public Connector(CalDavAccount account)
		{
			this.account = account;
		}

		/// <summary>
		/// Runs a command for the synchronizer; throws OperationCanceledException once the account
		/// has gone offline.
		/// </summary>
		public IResponse RunCommand(Synchronizer synchronizer, ICommand command)
		{
			while (true)
			{
				if (!synchronizer.Online)
					throw new OperationCanceledException();

				Credentials credentials = account.Credentials;
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(command.Uri);
				if (credentials != null)
				{
					request.Credentials = new NetworkCredential(credentials.UserName, credentials.Password);
					request.PreAuthenticate = true;
				}

				HttpWebResponse response;
				try
				{
					response = command.Execute(request);
				}
				catch (WebException e)
				{
					response = e.Response as HttpWebResponse;
					if (response == null)
						throw;
				}

				if (response.StatusCode == HttpStatusCode.Unauthorized && credentials != null)
				{
					WorkerStatus status = WorkerStatus.ThreadInstance;
					if (status != null && credentials.ReacquireCredentials(status,
						Globalization.Localize("Login to {0} failed", account.Configuration.AccountName)))
					{
						response.Close();
						if (credentials.PasswordIsSet)
							credentials.UpdateConfiguration();
						continue;
					}
				}
				return command.CreateResponse(response);
			}
		}
	}
}
