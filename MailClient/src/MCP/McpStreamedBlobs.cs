using MailClient.Streams;
using Microsoft.Extensions.Logging;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using System.Threading;

namespace MailClient.MCP;

/// <summary>
/// Hands blob streams from tool handlers to the transport, which then copies them into the
/// outgoing response frame without ever buffering the whole payload.
/// </summary>
/// <remarks>
/// A handler registers a stream and gets back placeholder bytes to put into its response. When the
/// response is written, the transport finds the placeholder, takes the registered stream and writes
/// its base64-encoded content in place of the placeholder.
/// </remarks>
internal static class McpStreamedBlobs
{
	internal readonly record struct StreamedBlob(string Id, int Index, int PlaceholderLength, Stream Content, long Length);

	/// <summary>
	/// Prefix (15 bytes) plus a 32-character "N" format GUID gives 47; Register and TryTake must
	/// agree on this length.
	/// </summary>
	private const int IdLength = 47;

	private static readonly Dictionary<string, PendingBlob> pending = [];

	private static readonly Lock pendingLock = new();

	private static readonly ILogger logger = new McpLoggerFactory().CreateLogger(nameof(McpStreamedBlobs));

	private static ReadOnlySpan<byte> Prefix => "mcpstreamedblob"u8;

	/// <summary>
	/// True while at least one registered stream has been neither taken nor discarded.
	/// </summary>
	public static bool HasPending
	{
		get
		{
			using Lock.Scope scope = pendingLock.EnterScope();
			return pending.Count > 0;
		}
	}

	/// <summary>
	/// Registers <paramref name="content"/> to be written base64-encoded into a response and returns the
	/// placeholder bytes that stand in for it: a unique id, followed by <c>L</c> and the byte length when the
	/// stream reports one.
	/// </summary>
	/// <remarks>
	/// The stream is discarded if the request is cancelled while it is still waiting to be written.
	/// </remarks>
	public static ReadOnlyMemory<byte> Register(Stream content, CancellationToken cancellationToken)
	{
		// The "N" format has no hyphens, so the id is pure ASCII letters and digits and cannot be
		// split by JSON escaping.
		string id = Encoding.ASCII.GetString(Prefix) + Guid.NewGuid().ToString("N");
		long length = GetLength(content);
		var stream = new Base64Utf8EncodeStream(content, false);
		var blob = new PendingBlob(stream, length);

		using (pendingLock.EnterScope())
		{
			// The blob is added before the cancellation callback is registered, so a token that is
			// already cancelled finds it and discards it at once.
			pending.Add(id, blob);
		}

		// Register runs the callback synchronously when the token is already cancelled; TryRemove
		// makes sure that only one of the callback and TryTake ever owns the blob.
		blob.Cancellation = cancellationToken.Register(static state =>
		{
			var (id, length) = ((string, long))state!;

			if (TryRemove(id, out PendingBlob? blob))
			{
				logger.LogInformation("Discarded streamed blob {BlobId} ({Length} bytes) because the request was cancelled before the response was written.", id, length);
				blob.Dispose();
			}
		}, (id, length));

		// A stream whose length cannot be read gets the placeholder without a length.
		return Encoding.ASCII.GetBytes(length >= 0 ? $"{id}L{length}" : id);
	}

	/// <summary>
	/// Finds the first placeholder in <paramref name="json"/> and takes the blob registered under its id,
	/// together with the placeholder's position and length.
	/// </summary>
	public static bool TryTake(ReadOnlySpan<byte> json, out StreamedBlob result)
	{
		result = default;
		int index = json.IndexOf(Prefix);

		// A prefix too close to the end cannot hold a full id and is not treated as a placeholder.
		if (index < 0 || index + IdLength > json.Length)
		{
			return false;
		}

		int end = index + IdLength;

		// The optional "L" and its digits are included in PlaceholderLength, so the whole
		// placeholder is cut from the frame.
		if (end < json.Length && json[end] == 'L')
		{
			end++;
			while (end < json.Length && json[end] >= '0' && json[end] <= '9')
			{
				end++;
			}
		}

		string id = Encoding.ASCII.GetString(json.Slice(index, IdLength));

		// An id that was never registered, or was already taken or discarded, leaves the JSON
		// untouched and returns false.
		if (!TryRemove(id, out PendingBlob? blob))
		{
			return false;
		}

		// After removal the cancellation must not dispose the stream; ownership of Content passes
		// to the caller.
		blob.Cancellation.Dispose();
		result = new StreamedBlob(id, index, end - index, blob.Stream, blob.Length);
		return true;
	}

	/// <summary>
	/// Returns the length of <paramref name="content"/>, or <c>-1</c> when the stream cannot report it.
	/// </summary>
	private static long GetLength(Stream content)
	{
		try
		{
			// Streams that cannot seek throw NotSupportedException here, which is mapped to -1.
			return content.Length;
		}
		catch (NotSupportedException)
		{
			return -1;
		}
	}

	private static bool TryRemove(string id, [NotNullWhen(true)] out PendingBlob? blob)
	{
		using Lock.Scope scope = pendingLock.EnterScope();
		return pending.Remove(id, out blob);
	}

	/// <summary>
	/// Holds a registered encode stream, the source length and the cancellation registration.
	/// </summary>
	private sealed class PendingBlob(Stream stream, long length) : IDisposable
	{
		public Stream Stream { get; } = stream;
		public long Length { get; } = length;
		public CancellationTokenRegistration Cancellation { get; set; }

		public void Dispose()
		{
			Cancellation.Dispose();
			Stream.Dispose();
		}
	}
}
