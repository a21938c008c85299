using ModelContextProtocol;
using ModelContextProtocol.Protocol;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;

namespace MailClient.MCP;

/// <summary>
/// Encodes outgoing MCP messages for the stream transports.
/// </summary>
internal static class StdIOMcpQueueWriter
{
	/// <summary>
	/// Serializes <paramref name="response"/> and, when it holds the placeholder of a registered
	/// streamed blob, gives the JSON and takes that blob; otherwise returns false and the response
	/// is written the ordinary way.
	/// </summary>
	public static bool TryEncodeStreamed(JsonRpcResponse response, [NotNullWhen(true)] out byte[]? json, out McpStreamedBlobs.StreamedBlob blob)
	{
		json = null;
		blob = default;

		// Without a registered blob no response can hold a placeholder, so nothing is serialized
		// twice.
		if (!McpStreamedBlobs.HasPending)
		{
			return false;
		}

		byte[] encoded = JsonSerializer.SerializeToUtf8Bytes<JsonRpcMessage>(response, McpJsonUtilities.DefaultOptions);

		if (!McpStreamedBlobs.TryTake(encoded, out blob))
		{
			return false;
		}

		json = encoded;
		return true;
	}
}
