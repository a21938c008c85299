using System;
using System.Net;
using System.Runtime.Serialization;

namespace MailClient.CalDav
{
	/// <summary>
	/// A CalDAV server refused a request or answered it in a way the account cannot use; the
	/// message tells what was asked and what the server said.
	/// </summary>
	[Serializable]
	public class CalDavException : MailExceptions.Exception
	{
		public CalDavException(string message)
			: base(message)
		{
		}

		public CalDavException(string message, HttpStatusCode statusCode, string statusMessage)
			: base(message + " (" + (int)statusCode + " " + statusMessage + ")")
		{
		}

		protected CalDavException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
