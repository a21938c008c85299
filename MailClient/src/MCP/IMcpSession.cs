using ModelContextProtocol.Server;
using System.Threading;
using System.Threading.Tasks;

namespace MailClient.MCP;

/// <summary>
/// One connected MCP client: the server that answers it and the notifications sent to it.
/// </summary>
internal interface IMcpSession
{
	long ConnectionId { get; }

	string Id { get; }

	McpServer Server { get; }

	bool IsConnected { get; }

	Task SendNotificationAsync(string method, CancellationToken cancellationToken = default);

	Task SendNotificationAsync<TParams>(string method, TParams @params, CancellationToken cancellationToken = default);
}
