using System;

using MailClient.Pop3.Db;

namespace MailClient.Accounts.Db {
	/// <summary>
	/// Serializable POP3 account configuration for compatibility.
	/// </summary>
	[Serializable, Obsolete]
	class POP3AccountConfiguration : Pop3AccountConfiguration {
		/// <summary>
		/// Initializes a new instance of the POP3AccountConfiguration class.
		/// </summary>
		public POP3AccountConfiguration(string accountName, string personName, string address,
			string organization, string username, string password, bool passwordIsSet,
			string host, int port, TlsType sSL, bool authenticate, bool includeInGlobalOperations,
			bool leaveMessagesOnServer, int deleteMessageInDays, bool removeWhenDeleted)
			: base(accountName, personName, address, organization,
				username, password, passwordIsSet, host, port, sSL, authenticate,
				includeInGlobalOperations, leaveMessagesOnServer, deleteMessageInDays,
				removeWhenDeleted) {
		}
	}
}
