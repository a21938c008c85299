using ModelContextProtocol;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;
using System.Threading;
using System.Threading.Tasks;

namespace MailClient.MCP;

/// <summary>
/// Exposes an MCP server and the transport it runs on as an <see cref="IMcpSession"/>.
/// </summary>
internal sealed class McpStdIOSession : IMcpSession
{
	private readonly McpServer server;

	private readonly ITransport transport;

	private readonly long connectionId;

	public McpStdIOSession(McpServer server, ITransport transport, long connectionId)
	{
		this.server = server;
		this.transport = transport;
		this.connectionId = connectionId;
	}

	public long ConnectionId
	{
		get
		{
			return connectionId;
		}
	}

	public string Id
	{
		get
		{
			// The transport may carry no session id, so callers get an empty string rather than
			// null.
			return transport.SessionId ?? string.Empty;
		}
	}

	public McpServer Server
	{
		get
		{
			return server;
		}
	}

	public bool IsConnected
	{
		get
		{
			// Only transports deriving from TransportBase expose a connection state; any other
			// transport reports false, even while open.
			TransportBase transportBase = transport as TransportBase;
			return transportBase != null && transportBase.IsConnected;
		}
	}

	/// <summary>
	/// Sends a notification through the server session.
	/// </summary>
	/// <param name="method">The notification method name.</param>
	/// <param name="cancellationToken">The cancellation token for the send operation.</param>
	public Task SendNotificationAsync(string method, CancellationToken cancellationToken = default)
	{
		// The server is viewed as an McpSession so that the session's own notification send is
		// used, with no request options.
		return ((McpSession)server).SendNotificationAsync(method, cancellationToken);
	}

	/// <summary>
	/// Sends a notification with parameters through the server session.
	/// </summary>
	/// <param name="method">The notification method name.</param>
	/// <param name="params">The notification params.</param>
	/// <param name="cancellationToken">The cancellation token for the send operation.</param>
	public Task SendNotificationAsync<TParams>(string method, TParams @params, CancellationToken cancellationToken = default)
	{
		// The null argument leaves the request options unset; the typed params are serialized by
		// the session.
		return ((McpSession)server).SendNotificationAsync<TParams>(method, @params, null, cancellationToken);
	}
}
