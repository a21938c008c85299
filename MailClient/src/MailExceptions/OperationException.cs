/*
 * Base for operation failures that may or may not be tied to an account; the constructors without
 * an account pass a null IAccount to AccountException.
 */
using System;
using MailClient;
using MailClient.Security;
using MailClient.Resources.Protocols;
using MailClient.Accounts;
using System.Runtime.Serialization;

namespace MailExceptions
{
	[Serializable]
	public class OperationException: AccountException
	{
		public OperationException(string message): base((IAccount)null, message) {}
		/// <summary>
		/// Inside namespace MailExceptions, Exception resolves to MailExceptions.Exception, not
		/// System.Exception, because the namespace's own types are looked up before using
		/// directives.
		/// </summary>
		public OperationException(string message, Exception innerException): base((IAccount)null, message, innerException) {}
		public OperationException(string message, string serverMessage): base((IAccount)null, message, serverMessage) {}
		public OperationException(IAccount account, string message): base(account, message) {}
		public OperationException(IAccount account, string message, string serverMessage): base(account, message, serverMessage) {}
	    protected OperationException(SerializationInfo info, StreamingContext context) : base(info, context) {}
	}
}
