using System;
using System.Runtime.Serialization;
using MailClient.Accounts;

namespace MailExceptions
{
	/// <summary>
	/// An error of an account's operation; the account may be null when the operation has none.
	/// </summary>
	[Serializable]
	public class AccountException : Exception
	{
		[NonSerialized]
		private readonly IAccount account;
		private readonly string serverMessage;

		/// <summary>
		/// Initialize a new instance of the <see cref="AccountException"/>
		/// </summary>
		/// <param name="account">Account</param>
		/// <param name="message">Message</param>
		public AccountException(IAccount account, string message)
			: base(message)
		{
			this.account = account;
		}

		/// <summary>
		/// Initialize a new instance of the <see cref="AccountException"/>
		/// </summary>
		/// <param name="account">Account</param>
		/// <param name="message">Message</param>
		/// <param name="serverMessage">The reply of the server that reported the error</param>
		public AccountException(IAccount account, string message, string serverMessage)
			: base(message)
		{
			this.account = account;
			this.serverMessage = serverMessage;
		}

		/// <summary>
		/// Initialize a new instance of the <see cref="AccountException"/>
		/// </summary>
		/// <param name="account">Account</param>
		/// <param name="message">Message</param>
		/// <param name="innerException">The exception that caused this one</param>
		public AccountException(IAccount account, string message, System.Exception innerException)
			: base(message, innerException)
		{
			this.account = account;
		}

		/// <summary>
		/// Initialize a new instance of the <see cref="AccountException"/>
		/// </summary>
		/// <param name="info">Serialization info</param>
		/// <param name="context">Serialization context</param>
		protected AccountException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			serverMessage = info.GetString("serverMessage");
		}

		public IAccount Account
		{
			get { return account; }
		}

		public string ServerMessage
		{
			get { return serverMessage; }
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("serverMessage", serverMessage);
		}
	}
}
