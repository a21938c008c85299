using System;
using System.IO;

namespace MailClient.Utils
{
	/// <summary>
	/// Protocol and component logs, written to the Logs folder of the profile.
	/// </summary>
	public static class Tracing
	{
		/// <summary>
		/// Opens the log <paramref name="name"/> (prefixed by <paramref name="prefix"/>, such as
		/// an account name) for appending, or gives null when logging is off.
		/// </summary>
		public static TextWriter GetProtocolLog(string prefix, string name, bool enabled)
		{
			if (!enabled)
			{
				return null;
			}
			string folder = Path.Combine(Settings.Settings.Instance.GetValue("DBLocation", null), "Logs");
			Directory.CreateDirectory(folder);
			string fileName = PathUtils.ReplaceInvalidPathCharsWithUnderscore(prefix + name) + ".log";
			StreamWriter writer = new StreamWriter(Path.Combine(folder, fileName), true);
			writer.AutoFlush = true;
			return TextWriter.Synchronized(writer);
		}
	}
}
