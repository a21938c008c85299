using System;
using System.Collections.Generic;
using System.IO;

namespace MailClient
{
	/// <summary>
	/// What a start of the program is asked for on its command line: a new message (a "mailto:"
	/// URL), a message file to open (.eml), the profile folder ("--profile &lt;folder&gt;"), and
	/// the MCP server on standard input and output instead of the window ("--mcp").
	/// </summary>
	public class Startup
	{
		private const string profileOption = "--profile";
		private const string mailtoScheme = "mailto:";
		private const string mcpOption = "--mcp";

		private readonly string mailTo;
		private readonly string messageFile;
		private readonly string profilePath;
		private readonly bool mcpServer;

		public Startup(IEnumerable<string> args)
		{
			using (IEnumerator<string> arg = args.GetEnumerator())
			{
				while (arg.MoveNext())
				{
					string value = arg.Current;
					if (String.IsNullOrEmpty(value))
						continue;

					if (value == profileOption)
					{
						if (arg.MoveNext())
							profilePath = arg.Current;
					}
					else if (value.StartsWith(profileOption + "=", StringComparison.Ordinal))
						profilePath = value.Substring(profileOption.Length + 1);
					else if (value == mcpOption)
						mcpServer = true;
					else if (value.StartsWith(mailtoScheme, StringComparison.OrdinalIgnoreCase))
						mailTo = value;
					else
						messageFile = Path.GetFullPath(value);
				}
			}
		}

		/// <summary>
		/// The "mailto:" URL to start a new message with, or null.
		/// </summary>
		public string MailTo
		{
			get { return mailTo; }
		}

		/// <summary>
		/// The full path of the message file to open, or null.
		/// </summary>
		public string MessageFile
		{
			get { return messageFile; }
		}

		/// <summary>
		/// The profile folder named on the command line, or null for the default one.
		/// </summary>
		public string ProfilePath
		{
			get { return profilePath; }
		}

		/// <summary>
		/// Whether the start serves an MCP client on standard input and output.
		/// </summary>
		public bool McpServer
		{
			get { return mcpServer; }
		}

		/// <summary>
		/// Whether the start asks for nothing but the program's window.
		/// </summary>
		public bool RequestsNewWindow
		{
			get { return mailTo == null && messageFile == null; }
		}
	}
}
