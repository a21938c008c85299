/*
 * Exception type with an optional message; it adds no fields or behaviour to Exception.
 */
using System;

namespace MailClient.Db
{
	public class DatabaseNewerVersionException : Exception
	{
		public DatabaseNewerVersionException() : base()
		{
		}
		
		public DatabaseNewerVersionException(string error) : base(error)
		{
		}
	}
}
