using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace MailClient.MCP;

/// <summary>
/// Stream transport that serializes all writes to the output stream and writes responses carrying
/// streamed blobs by copying the blob content straight into the outgoing frame.
/// </summary>
internal sealed class McpStreamServerTransport : StreamServerTransport
{
	/// <summary>
	/// Held for the whole of every write so that responses never interleave on the output stream.
	/// </summary>
	private readonly SemaphoreSlim sendLock = new(1, 1);

	private readonly ILogger logger;

	private readonly Stream outputStream;

	/// <summary>
	/// Cancelled when the transport disposes, so an in-flight blob copy is released.
	/// </summary>
	private readonly CancellationTokenSource shutdownCts = new();

	public McpStreamServerTransport(Stream inputStream, Stream outputStream, string? serverName = null, ILoggerFactory? loggerFactory = null)
		: this(Guid.NewGuid().ToString("N"), inputStream, outputStream, serverName, loggerFactory)
	{
	}

	public McpStreamServerTransport(string sessionId, Stream inputStream, Stream outputStream, string? serverName = null, ILoggerFactory? loggerFactory = null)
		: base(inputStream, outputStream, serverName, loggerFactory)
	{
		ArgumentNullException.ThrowIfNull(sessionId);

		SessionId = sessionId;
		logger = loggerFactory?.CreateLogger(nameof(McpStreamServerTransport)) ?? NullLogger.Instance;
		this.outputStream = outputStream;
	}

	public override async Task SendMessageAsync(JsonRpcMessage message, CancellationToken cancellationToken = default)
	{
		// Waiting honours the caller's token; once the lock is held, a cancellation cannot leave
		// it held, because the finally block releases it.
		await sendLock.WaitAsync(cancellationToken).ConfigureAwait(false);

		try
		{
			// Only responses that contain a registered placeholder take the streamed path; all
			// other messages use the base serialization.
			if (message is JsonRpcResponse response && StdIOMcpQueueWriter.TryEncodeStreamed(response, out byte[]? json, out McpStreamedBlobs.StreamedBlob blob))
			{
				await WriteStreamedAsync(json, blob, response.Id, cancellationToken).ConfigureAwait(false);
				return;
			}

			await base.SendMessageAsync(message, cancellationToken).ConfigureAwait(false);
		}
		finally
		{
			sendLock.Release();
		}
	}

	/// <summary>
	/// Writes a frame whose attachment bytes stream from their producer into the output, returning only once the
	/// trailing newline has flushed.
	/// </summary>
	/// <remarks>
	/// The blob stream is disposed on every path. A failed write closes the transport.
	/// </remarks>
	private async Task WriteStreamedAsync(byte[] json, McpStreamedBlobs.StreamedBlob blob, RequestId responseId, CancellationToken cancellationToken)
	{
		// The blob stream is disposed on every return and throw, including the disconnected path.
		using Stream _ = blob.Content;

		if (!IsConnected)
		{
			logger.LogWarning("Dropped streamed blob {BlobId} ({Length} bytes) of response {ResponseId} because the transport is disconnected.", blob.Id, blob.Length, responseId);
			return;
		}

		// The check runs after the connection check and before any byte is written, so a
		// cancellation here leaves no partial frame.
		cancellationToken.ThrowIfCancellationRequested();

		try
		{
			// Once writing has begun, only shutdown stops it; cancelling the request mid-frame
			// would leave a broken frame on the stream.
			CancellationToken token = shutdownCts.Token;
			// The frame is written as the JSON up to the placeholder, then the base64 content,
			// then the rest of the JSON, then a newline.
			await outputStream.WriteAsync(json.AsMemory(0, blob.Index), token).ConfigureAwait(false);
			await blob.Content.CopyToAsync(outputStream, token).ConfigureAwait(false);
			await outputStream.WriteAsync(json.AsMemory(blob.Index + blob.PlaceholderLength), token).ConfigureAwait(false);
			await outputStream.WriteAsync("\n"u8.ToArray(), token).ConfigureAwait(false);
			await outputStream.FlushAsync(token).ConfigureAwait(false);
			logger.LogInformation("Streamed blob {BlobId} ({Length} bytes) in response {ResponseId}.", blob.Id, blob.Length, responseId);
		}
		catch (Exception ex)
		{
			logger.LogError(ex, "Failed to stream blob {BlobId} ({Length} bytes) in response {ResponseId}, closing the transport.", blob.Id, blob.Length, responseId);
			// The output may hold a partial frame, so the transport is closed rather than reused.
			await DisposeAsync().ConfigureAwait(false);

			// Cancellation is rethrown as is only when the caller's token requested it; shutdown
			// and I/O failures become IOException.
			if (ex is OperationCanceledException && cancellationToken.IsCancellationRequested)
			{
				throw;
			}

			throw new IOException("Failed to send message.", ex);
		}
	}

	/// <summary>
	/// Cancels any blob copy still writing to the output before the base transport disposes.
	/// </summary>
	public override async ValueTask DisposeAsync()
	{
		// Cancelling first releases a blob copy that holds sendLock, so the base disposal is not
		// left waiting on it.
		await shutdownCts.CancelAsync().ConfigureAwait(false);
		await base.DisposeAsync().ConfigureAwait(false);
	}
}
