using System;
using System.Runtime.Serialization;

namespace MailExceptions
{
	/// <summary>
	/// An exception that indicates that an error has occurred when opening a folder on the mail server.
	/// </summary>
	[Serializable]
	public class FolderOpenException : OperationException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FolderOpenException"/> class with a specified error message.
		/// </summary>
		/// <param name="message">
		/// The message that describes the error. 
		/// </param>
		public FolderOpenException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FolderOpenException"/> class with a specified error message and a server message.
		/// </summary>
		/// <param name="message">
		/// The message that describes the error. 
		/// </param>
		/// <param name="serverMessage">
		/// The message returned by the mail server. 
		/// </param>
		public FolderOpenException(string message, string serverMessage)
			: base(message, serverMessage)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FolderOpenException"/> class with serialized data.
		/// </summary>
		/// <param name="info">
		/// The object that holds the serialized object data.
		/// </param>
		/// <param name="context">
		/// The contextual information about the source or destination.
		/// </param>
		protected FolderOpenException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
