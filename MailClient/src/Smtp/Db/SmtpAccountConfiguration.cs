/*
 * Keeps the server, TLS mode and credentials model of one SMTP account on top of the shared
 * account settings. Each setter raises OnPropertyChanged with its property's name only when the
 * value differs. CreateAccount builds an SmtpAccount from this object.
 */
using System;

using MailClient.Accounts;

namespace MailClient.Smtp.Db
{
	/// <summary>
	/// SMTP account settings: the server, how TLS is used and where the credentials come from
	/// (Anonymous sends without AUTH).
	/// </summary>
	[Serializable]
	class SmtpAccountConfiguration : AccountConfiguration, ISmtpAccountConfiguration
	{
		#region Data members

		protected string host;
		protected int port;
		protected TlsType sSL;
		protected CredentialsModelTypes accountCredentialsModel;

		#endregion

		#region Constructor

		public SmtpAccountConfiguration(string accountName, string username, string password, bool passwordIsSet, bool enabled,
			string host, int port, TlsType sSL, CredentialsModelTypes accountCredentialsModel)
			: base(accountName, username, password, passwordIsSet, enabled)
		{
			// Fields are assigned directly rather than through the setters, so construction raises
			// no change notifications.
			this.host = host;
			this.port = port;
			this.sSL = sSL;
			this.accountCredentialsModel = accountCredentialsModel;
		}

		#endregion

		#region Properties

		/// <summary>
		/// A blank account name falls back to the host.
		/// </summary>
		public override string AccountName
		{
			get
			{
				string name = base.AccountName;
				// A null or empty stored name yields Host instead, which can itself be null.
				if (!string.IsNullOrEmpty(name))
				{
					return name;
				}

				return Host;
			}
			set
			{
				// The value is stored as given, so after setting "" the getter still reports the
				// host.
				base.AccountName = value;
			}
		}

		public string Host
		{
			get
			{
				return host;
			}
			set
			{
				// Assigning the current value again raises no notification.
				if (host != value)
				{
					host = value;
					OnPropertyChanged("Host");
				}
			}
		}

		public int Port
		{
			get
			{
				return port;
			}
			set
			{
				if (port != value)
				{
					port = value;
					OnPropertyChanged("Port");
				}
			}
		}

		public TlsType SSL
		{
			get
			{
				return sSL;
			}
			set
			{
				if (sSL != value)
				{
					sSL = value;
					OnPropertyChanged("SSL");
				}
			}
		}

		public CredentialsModelTypes AccountCredentialsModel
		{
			get { return accountCredentialsModel; }
			set
			{
				if (accountCredentialsModel != value)
				{
					accountCredentialsModel = value;
					OnPropertyChanged("AccountCredentialsModel");
				}
			}
		}

		#endregion

		#region Internal

		internal override IAccount CreateAccount()
		{
			return new SmtpAccount(this);
		}

		#endregion
	}
}
