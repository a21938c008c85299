using System;
using System.Threading;
using MailClient.MCP;

namespace MailClient
{
	public static partial class Program
	{
		/// <summary>
		/// Serves one MCP client on standard input and output, over the profile in the folder,
		/// without the window; ends when the client closes its input.
		/// </summary>
		private static int RunMcpServer(string profileFolder)
		{
			OpenProfile(profileFolder);
			try
			{
				McpServerHost.RunSessionAsync(Console.OpenStandardInput(), Console.OpenStandardOutput(), CancellationToken.None).GetAwaiter().GetResult();
			}
			finally
			{
				CloseProfile();
			}
			return 0;
		}
	}
}
