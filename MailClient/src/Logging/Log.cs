using System;
using System.Diagnostics;

namespace MailClient.Logging
{
	/// <summary>
	/// The program's diagnostic log: lines go to the trace listeners, stamped with the time.
	/// </summary>
	public static class Log
	{
		public static void WriteLine(string message)
		{
			Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message);
		}
	}
}
