/*
 * Holds the settings of one POP3 account: host, port, TLS mode, credential model, leave-on-server
 * and deletion options, and notification settings. Each setter raises a property change only when
 * the value actually changes, and changes inside the notification settings are passed on as this
 * object's own property changes. The same object records which message UIDs this account has
 * already seen in the AccountUIDs table, looked up with CheckUIDs or CheckUID and added with
 * AddUID. CreateAccount builds a Pop3Account from this configuration.
 */
using System;
using System.Collections.Generic;
using System.Text;

using MailClient.Db;

using MailClient.Accounts;
using MailClient.Mail;
using MailClient.Storage.Query.Db;
using MailClient.Storage.Query;
using MailClient.Storage.Data;


namespace MailClient.Pop3.Db
{
	[Serializable]
	class Pop3AccountConfiguration : AccountConfiguration, IPop3AccountConfiguration
	{
		#region Data members

		protected string host;
		protected int port;
		
		protected TlsType sSL;

        protected CredentialsModelTypes accountCredentialsModel;

        protected bool leaveMessagesOnServer;
        protected int deleteMessageInDays;
        protected bool removeWhenDeleted;


        protected NotificationSettingCollection notificationSettings;

		#endregion

		#region Constructor

		/// <summary>
		/// notificationSettings must not be null here, because the change handler is attached to it
		/// straight away.
		/// </summary>
		public Pop3AccountConfiguration(string accountName, string username, string password, bool passwordIsSet,  bool enabled,
                    string host, int port, TlsType sSL, CredentialsModelTypes accountCredentialsModel, bool leaveMessagesOnServer, 
                        int deleteMessageInDays, bool removeWhenDeleted, NotificationSettingCollection notificationSettings)
		  : base(accountName, username, password, passwordIsSet, enabled)
		{
			this.host = host;
            this.port = port;
            this.sSL = sSL;
            this.accountCredentialsModel = accountCredentialsModel;

            this.leaveMessagesOnServer = leaveMessagesOnServer;
            this.deleteMessageInDays = deleteMessageInDays;
            this.removeWhenDeleted = removeWhenDeleted;

            this.notificationSettings = notificationSettings;
            this.notificationSettings.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(notificationSettings_PropertyChanged);
		}
				
		#endregion
		
		#region Properties

        public override string AccountName
        {
            get
            {
                // Falls back to Host when the stored name is null or empty, so an unnamed account
                // shows its host string. The setter stores only the base value, so the getter can
                // return a name that was never set.
                string name = base.AccountName;
                if (!string.IsNullOrEmpty(name))
                {
                    return name;
                }

                return Host;
            }
            set
            {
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
				// The same pattern is used in every setter: assign and notify only on a real
				// change, so setting the current value raises nothing.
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



        public bool LeaveMessagesOnServer
        {
            get
            {
                return leaveMessagesOnServer;
            }
            set
            {
                if (leaveMessagesOnServer != value)
                {
                    leaveMessagesOnServer = value;
                    OnPropertyChanged("LeaveMessagesOnServer");
                }
            }
        }
        public int DeleteMessageInDays
        {
            get
            {
                return deleteMessageInDays;
            }
            set
            {
                if (deleteMessageInDays != value)
                {
                    deleteMessageInDays = value;
                    OnPropertyChanged("DeleteMessageInDays");
                }
            }
        }
        public bool RemoveWhenDeleted
        {
            get
            {
                return removeWhenDeleted;
            }
            set
            {
                if (removeWhenDeleted != value)
                {
                    removeWhenDeleted = value;
                    OnPropertyChanged("RemoveWhenDeleted");
                }
            }
        }


        public NotificationSettingCollection NotificationSettings
        {
            get
            {
                // Creates an empty collection and attaches the handler if the field is null, so
                // the getter never returns null.
                if (notificationSettings == null)
                {
                    notificationSettings = new NotificationSettingCollection();
                    notificationSettings.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(notificationSettings_PropertyChanged);
                }

                return notificationSettings;
            }
        }

        private void notificationSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Re-raised under the inner property's name, so listeners see it as a change on this
            // configuration.
            OnPropertyChanged(e.PropertyName);
        }

		#endregion
		
		#region General methods

        /// <summary>
        /// Returns the stored UIDs and received times, for this account only, of those UIDs in
        /// uidsList that are already in AccountUIDs. UIDs not found are simply absent from the
        /// result.
        /// </summary>
        public List<UIDWithReceived> CheckUIDs(List<string> uidsList)
        {
            List<UIDWithReceived> existingUIDs = new List<UIDWithReceived>();
            string fieldName = "account";

            // Matches on the account column using this configuration's Id.
            FieldQuery accountQuery = new FieldQuery(fieldName, base.Id.ToString(), FieldQuery.QueryMatchType.Equal);
            ListQuery listQuery = new ListQuery("uid", uidsList);

            // The true flag combines the account match and the UID list into a single condition,
            // which QueryProcessor turns into SQL text.
            BooleanQuery query = new BooleanQuery(
                    true, accountQuery, listQuery
                );

            string condition = QueryProcessor.ConvertQuery(new QueryDefinition(query));
            using (System.Data.IDataReader reader = Database.Instance.CommandQuery(string.Format(@"select uid, received from ""AccountUIDs"" where {0}", condition)))
            {
                while (reader.Read())
                {
                    UIDWithReceived item = new UIDWithReceived();
                    // The column indices follow the select list: 0 is uid, 1 is received.
                    item.UID = reader.GetString(0);
                    item.Received = reader.GetDateTime(1);
                    existingUIDs.Add(item);
                }
            }
            return existingUIDs;
        }

		public bool CheckUID(string uid, out DateTime received)
		{
            // The account Id is placed in the SQL text directly, while the uid goes in as a
            // parameter.
            using (System.Data.IDataReader reader = Database.Instance.CommandQuery(
				@"select * from ""AccountUIDs"" where ""account"" = " + Id + " and \"uid\"=?",
				new DatabaseParameter("uid", uid)))
			{
				if (reader.Read())
                {
                    // Because the query uses select *, column 2 is read as the received time, so
                    // this depends on the column order of AccountUIDs.
                    received = reader.GetDateTime(2);
					return true; 
                }
			}
            // When no row is found, received is DateTime.MinValue and the result is false.
            received = DateTime.MinValue;
			return false;
		}

        public bool CheckUID(string uid)
        {
            DateTime received;
            return CheckUID(uid, out received);
        }

        /// <summary>
        /// Stores the uid with the current local time. It does not check whether the uid is already
        /// recorded.
        /// </summary>
        public void AddUID(string uid)
        {
            
            Database.Instance.Insert("AccountUIDs", 
                new DatabaseParameter("account", Id),
                new DatabaseParameter("uid", uid),
                new DatabaseParameter("received", DateTime.Now)
                );
        }

		#endregion
		
        #region Internal

        internal override IAccount CreateAccount()
        {
            return new Pop3Account(this);
        }

		#endregion
	}
}
