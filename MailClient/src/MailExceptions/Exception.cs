using System;
using System.Runtime.Serialization;

namespace MailExceptions
{
	/// <summary>
	/// Base of the program's own exceptions: an error whose message can be shown to the user.
	/// </summary>
	[Serializable]
	public class Exception : System.Exception
	{
		/// <summary>
		/// Initialize a new instance of the <see cref="Exception"/>
		/// </summary>
		/// <param name="message">Message</param>
		public Exception(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Initialize a new instance of the <see cref="Exception"/>
		/// </summary>
		/// <param name="message">Message</param>
		/// <param name="innerException">The exception that caused this one</param>
		public Exception(string message, System.Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>
		/// Initialize a new instance of the <see cref="Exception"/>
		/// </summary>
		/// <param name="info">Serialization info</param>
		/// <param name="context">Serialization context</param>
		protected Exception(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
