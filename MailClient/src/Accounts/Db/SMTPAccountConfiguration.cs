using System;

using MailClient.Smtp.Db;

namespace MailClient.Accounts.Db {
	/// <summary>
	/// Serializable SMTP account configuration for compatibility.
	/// </summary>
	[Serializable, Obsolete]
	class SMTPAccountConfiguration : SmtpAccountConfiguration {
		/// <summary>
		/// Initializes a new instance of the SMTPAccountConfiguration class.
		/// </summary>
		public SMTPAccountConfiguration(string accountName, string personName, string address,
			string organization, string username, string password, bool passwordIsSet,
			string host, int port, TlsType sSL, bool authenticate, bool includeInGlobalOperations)
			: base(accountName, personName, address, organization,
				username, password, passwordIsSet, host, port, sSL, authenticate,
				includeInGlobalOperations) {
		}
	}
}
