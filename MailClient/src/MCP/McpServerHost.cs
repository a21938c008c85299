using MailClient.AI.Tools;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace MailClient.MCP;

/// <summary>
/// Runs the program's MCP server for one client connected through a pair of streams (the
/// standard input and output of a bridge, or a socket): it answers until the client goes away.
/// </summary>
internal static class McpServerHost
{
	private static long lastConnectionId;

	/// <summary>
	/// Serves one client: the enabled tools over the open profile, named in snake_case.
	/// </summary>
	public static async Task RunSessionAsync(Stream inputStream, Stream outputStream, CancellationToken cancellationToken)
	{
		var loggerFactory = new McpLoggerFactory();
		await using var transport = new McpStreamServerTransport(inputStream, outputStream, BrandingUtils.BrandName, loggerFactory);

		var options = new McpServerOptions
		{
			ServerInfo = new Implementation { Name = BrandingUtils.BrandName, Version = Assembly.GetExecutingAssembly().GetName().Version.ToString() },
			ToolCollection = [],
		};

		foreach (McpServerTool tool in McpUtils.GetEnabledToolsInSnakeCase(Settings.Settings.Instance, MailTools.All.Select(function => McpServerTool.Create(function))))
		{
			options.ToolCollection.Add(tool);
		}

		await using McpServer server = McpServer.Create(transport, options, loggerFactory);
		IMcpSession session = new McpStdIOSession(server, transport, Interlocked.Increment(ref lastConnectionId));

		await session.Server.RunAsync(cancellationToken).ConfigureAwait(false);
	}
}
