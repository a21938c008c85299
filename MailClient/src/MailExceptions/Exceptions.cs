using System;
using System.Runtime.Serialization;
using System.IO;
using MailClient.Resources;
using MailClient.Accounts;

namespace MailExceptions
{
    /// <summary>
	/// Connection exception
	/// </summary>
	[Serializable]
	public class ConnectionException : AccountException
	{
		/// <summary>
		/// Initialize a new instance of the <see cref="ConnectionException"/>
		/// </summary>
		/// <param name="account">Account</param>
		/// <param name="message">Message</param>
		public ConnectionException(IAccount account, string message) : base(account, message)
		{

		}

		/// <summary>
		/// Initialize a new instance of the <see cref="ConnectionException"/>
		/// </summary>
		/// <param name="account">Account</param>
		/// <param name="message">Message</param>
		/// <param name="serverMessage">Message added to the argument <paramref name="message"/> by newline.</param>
		public ConnectionException(IAccount account, string message, string serverMessage) : base(account, message + "\n(" + serverMessage + ")")
		{
		
		}

		/// <summary>
		/// Initialize a new instance of the <see cref="ConnectionException"/>
		/// </summary>
		/// <param name="info">Serialization info</param>
		/// <param name="context">Serialization context</param>
		protected ConnectionException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		
		}
	}

	/// <summary>
	/// Exception appears when not successful login
	/// </summary>
	[Serializable()]
	public class LoginException : ConnectionException
	{
		/// <summary>
		/// Initialize a new instance of the <see cref="LoginException"/>
		/// </summary>
		/// <param name="account">Account</param>
		/// <param name="message">Message</param>
		public LoginException(IAccount account, string message)
			: base(account, message)
		{
		}

		/// <summary>
		/// Initialize a new instance of the <see cref="LoginException"/>
		/// </summary>
		/// <param name="account">Account</param>
		/// <param name="message">Message</param>
		/// <param name="serverMessage">Message added to the argument <paramref name="message"/> by newline.</param>
		public LoginException(IAccount account, string message, string serverMessage)
			: base(account, message, serverMessage)
		{
		}

		/// <summary>
		/// Initialize a new instance of the <see cref="LoginException"/>
		/// </summary>
		/// <param name="info">Serialization info</param>
		/// <param name="context">Serialization context</param>
		protected LoginException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}

    /// <summary>
    /// Represents exceptions that are thrown when a operation is aborted.
    /// </summary>
    [Serializable]
    public class AbortedException : Exception
    {
        /// <summary>
        /// Creates a new instance of a AbortedException class with a specified error message.
        /// </summary>
        /// <param name="message">Exception message.</param>
        public AbortedException(String message)
            : base(message)
        {
        }

        /// <summary>
        /// Creates a new instance of a AbortedException class with a serialized data.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Serialization context.</param>
        protected AbortedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

	/// <summary>
	/// Not downloaded exception appear when try manipulate with dosn't download message
	/// </summary>
	[Serializable]
	public class NotDownloadedException : IOException
	{
        /// <summary>
        /// Creates a new instance of a NotDownloadedException class.
        /// </summary>
		public NotDownloadedException() :
			base(MailClient.Resources.MailExceptions.MessageWasNotCompletely)
		{
		}

        /// <summary>
        /// Creates a new instance of a NotDownloadedException class with a serialized data.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Serialization context.</param>
		protected NotDownloadedException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}

    /// <summary>
    /// Represents exceptions that are thrown when a mail send operation fails.
    /// </summary>
    [Serializable]
    public class MailSendException : Exception
    {
        /// <summary>
        /// Creates a new instance of a MailSendException class with a specified error message.
        /// </summary>
        /// <param name="message">Exception message.</param>
        public MailSendException(String message)
            : base(message)
        {
        }

        /// <summary>
        /// Creates a new instance of a MailSendException class with a serialized data.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Serialization context.</param>
        protected MailSendException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
