using System.Collections.Generic;
using System.IO;
using System.Text;

namespace MailClient.Utils
{
	/// <summary>
	/// String helpers of the macOS integration.
	/// </summary>
	internal static class IntegrationStrings
	{
		/// <summary>
		/// Splits text the way a shell splits a command line: at white space outside double quotes;
		/// a backslash takes the next character as it is. Null or empty text gives an empty list.
		/// </summary>
		public static List<string> SplitAsCommandLineArgs(this string text)
		{
			var args = new List<string>();
			var current = new StringBuilder();
			bool inQuotes = false, inArgument = false;
			for (int i = 0; i < (text?.Length ?? 0); i++)
			{
				char c = text[i];
				if (c == '\\' && i + 1 < text.Length)
				{
					current.Append(text[++i]);
					inArgument = true;
				}
				else if (c == '"')
				{
					inQuotes = !inQuotes;
					inArgument = true;
				}
				else if (char.IsWhiteSpace(c) && !inQuotes)
				{
					if (inArgument)
						args.Add(current.ToString());
					current.Clear();
					inArgument = false;
				}
				else
				{
					current.Append(c);
					inArgument = true;
				}
			}
			if (inArgument)
				args.Add(current.ToString());
			return args;
		}

		/// <summary>
		/// The absolute form of the path.
		/// </summary>
		public static string GetFullPath(this string path)
		{
			return Path.GetFullPath(path);
		}
	}
}
