/*
 * Defines the IMAP exceptions on top of OperationException: ImapException passes each of its
 * constructor's arguments straight to the matching base constructor, and FolderOpenException fixes
 * the message to a resource string while keeping the server's reply.
 */
using System;
using System.Runtime.Serialization;
using MailClient;
using MailClient.Security;
using MailClient.Resources.Protocols;
using MailExceptions;
using MailClient.Data.SpamFilters;
using MailClient.Accounts;
using MailClient.Data;

namespace MailClient.Imap
{
	[Serializable]
	public class ImapException: OperationException
	{
		public ImapException(string message): base(message) {}
		/// <summary>
		/// The inner exception type is spelled out as MailExceptions.Exception because both System
		/// and MailExceptions are imported, so a bare Exception would be ambiguous.
		/// </summary>
		public ImapException(string message, MailExceptions.Exception innerException) : base(message, innerException) {}
		public ImapException(string message, string serverMessage): base(message, serverMessage) {}
		public ImapException(IAccount account, string message) : base(account, message) {}
		public ImapException(IAccount account, string message, string serverMessage) : base(account, message, serverMessage) {}
	    protected ImapException(SerializationInfo info, StreamingContext context) : base(info, context) {}
	}

	/// <summary>
	/// Throws when we cannot open operation for work with folder
	/// </summary>
	[Serializable]
	public class FolderOpenException: ImapException
	{
		/// <summary>
		/// The caller supplies only the account and the server's text; the message comes from
		/// Imap_base.CannotChangeFolder.
		/// </summary>
		public FolderOpenException(IAccount account, string serverMessage)
			:base(account, Imap_base.CannotChangeFolder, serverMessage) {}

	    protected FolderOpenException(SerializationInfo info, StreamingContext context) : base(info, context) {}
	}
}
