using MailClient.AI;
using MailClient.Settings;
using ModelContextProtocol;
using ModelContextProtocol.Server;
using MailClient.Storage.Application;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace MailClient.MCP;

/// <summary>
/// Provides helpers for the MCP transport address, tool errors and tool enablement.
/// </summary>
internal static partial class McpUtils
{
	public const string TransportAddressSalt = "zaltaVik MCP pipe";

	/// <summary>
	/// Selects the per-user temporary directory in the macOS system configuration string API.
	/// </summary>
	private const int DarwinUserTempDirectory = 65537;

	/// <summary>
	/// The largest temporary directory name length that is accepted.
	/// </summary>
	private const nuint MaxDarwinUserTempDirectoryLength = 1024;

	/// <summary>
	/// The Darwin Unix-domain socket path limit.
	/// </summary>
	private const int MaxUnixSocketPathLength = 104;

	[DllImport("/usr/lib/libSystem.B.dylib", EntryPoint = "confstr")]
	private static extern nuint Confstr(int name, nint buffer, nuint length);

	[DllImport("/usr/lib/libSystem.B.dylib", EntryPoint = "confstr")]
	private static extern nuint Confstr(int name, [Out] byte[]? buffer, nuint length);

	/// <summary>
	/// Returns the transport socket path for a database location: a name hashed from the location inside macOS's
	/// per-user temporary directory.
	/// </summary>
	public static string GetTransportAddress(string dbLocation)
	{
		dbLocation = NormalizeDbLocation(dbLocation);

		// Salting and hashing the trimmed location gives every database a fixed 32-character hex
		// name, which keeps the path short and free of special characters.
		return GetMacTransportAddress(Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(TransportAddressSalt + (dbLocation ?? string.Empty)))));
	}

	/// <summary>
	/// Returns a normalized persistence location.
	/// </summary>
	/// <param name="dbLocation">The raw persistence location.</param>
	public static string NormalizeDbLocation(string dbLocation)
	{
		if (string.IsNullOrEmpty(dbLocation))
		{
			// Null and empty locations are returned unchanged; GetTransportAddress then hashes the
			// salt alone.
			return dbLocation;
		}

		dbLocation = dbLocation.Trim();

		return dbLocation;
	}

	public static string GenerateSecret()
	{
		// 16 random bytes give a 32-character uppercase hex string.
		Span<byte> buf = stackalloc byte[16];
		RandomNumberGenerator.Fill(buf);
		return Convert.ToHexString(buf);
	}

	/// <summary>
	/// Returns whether a tool exception should be exposed to MCP clients.
	/// </summary>
	/// <param name="exception">The exception thrown by a tool operation.</param>
	public static bool IsExpectedToolException(Exception exception)
	{
		// Any other exception type is treated as unexpected and is not converted into a
		// client-visible error. An argument a call lacks (the tool's "arguments" are short of a
		// required parameter) is the client's to mend, as a malformed one (JsonException) is.
		return exception is McpException || exception is MailExceptions.OperationException || exception is JsonException || exception is ArgumentException { ParamName: "arguments" };
	}

	/// <summary>
	/// Creates an MCP error for a tool operation while preserving protocol error codes for explicit MCP
	/// protocol errors.
	/// </summary>
	/// <param name="exception">The exception thrown by a tool operation.</param>
	/// <param name="pascalCaseToolNames">The known MCP tool names to replace in the message.</param>
	public static McpException CreateToolException(Exception exception, IReadOnlyList<string> pascalCaseToolNames)
	{
		ArgumentNullException.ThrowIfNull(exception);
		ArgumentNullException.ThrowIfNull(pascalCaseToolNames);

		return CreateToolException(exception, SnakeCaseUtils.CreateKnownIdentifierMappings(pascalCaseToolNames));
	}

	/// <summary>
	/// Creates an MCP error for a tool operation while preserving protocol error codes for explicit MCP
	/// protocol errors.
	/// </summary>
	/// <param name="exception">The exception thrown by a tool operation.</param>
	/// <param name="knownIdentifierMappings">The known MCP tool identifier replacements.</param>
	public static McpException CreateToolException(Exception exception, IReadOnlyDictionary<string, string> knownIdentifierMappings)
	{
		ArgumentNullException.ThrowIfNull(exception);
		ArgumentNullException.ThrowIfNull(knownIdentifierMappings);

		if (!IsExpectedToolException(exception))
		{
			// Callers must check IsExpectedToolException first; unexpected exceptions are rejected
			// here.
			throw new ArgumentException("Only expected MCP tool exceptions can be converted.", nameof(exception), exception);
		}

		string message = SnakeCaseUtils.ReplaceKnownNames(exception.Message, knownIdentifierMappings);
		// Only protocol exceptions keep their error code; every other type becomes a plain
		// McpException with the rewritten message.
		McpException toolException = exception is McpProtocolException protocolException ? new McpProtocolException(message, protocolException.ErrorCode) : new McpException(message);

		if (exception.StackTrace is string stackTrace)
		{
			// The original stack trace is carried onto the new exception so that logs still show
			// where the failure came from.
			// net48 lacks ExceptionDispatchInfo.SetRemoteStackTrace; the field it sets is set here.
			typeof(Exception).GetField("_remoteStackTraceString", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.SetValue(toolException, stackTrace + Environment.NewLine);
		}

		return toolException;
	}

	public static bool IsToolEnabled(Settings.Settings settings, McpServerTool tool)
	{
		// Settings are keyed by snake_case MCP tool names.
		return settings.GetMcpToolEnabled(SnakeCaseUtils.ConvertPascalCaseToSnakeCase(tool.ProtocolTool.Name), true);
	}

	/// <summary>
	/// Returns the given tools with protocol names converted to snake_case, leaving the originals untouched.
	/// </summary>
	public static IEnumerable<McpServerTool> ConvertToolsToSnakeCase(IEnumerable<McpServerTool> tools)
	{
		var pascalToolArray = tools.ToArray();
		var pascalCaseToolNames = pascalToolArray.Select(tool => tool.ProtocolTool.Name).ToList();

		return SnakeCaseUtils.ConvertToolsToSnakeCase(pascalToolArray, pascalCaseToolNames);
	}

	/// <summary>
	/// Returns the enabled tools with protocol names converted to snake_case, leaving the originals
	/// untouched for dispatch.
	/// </summary>
	public static IEnumerable<McpServerTool> GetEnabledToolsInSnakeCase(Settings.Settings settings, IEnumerable<McpServerTool> tools)
	{
		var pascalToolArray = tools.ToArray();
		var pascalCaseToolNames = pascalToolArray.Select(tool => tool.ProtocolTool.Name).ToList();
		// Tools are renamed before filtering, so IsToolEnabled converts names that are already
		// snake_case.
		var tooldArray = SnakeCaseUtils.ConvertToolsToSnakeCase(pascalToolArray, pascalCaseToolNames).ToArray();

		return GetEnabledTools(settings, tooldArray);
	}

	public static IEnumerable<McpServerTool> GetEnabledTools(Settings.Settings settings, IEnumerable<McpServerTool> tools)
	{
		foreach (var tool in tools)
		{
			if (IsToolEnabled(settings, tool))
			{
				yield return tool;
			}
		}
	}

	internal static string GetMacTransportAddress(string pipeName)
	{
		string transportAddress = Path.Combine(GetDarwinUserTempDirectory(), pipeName);

		// For example, a 90-byte temp directory plus a slash and a 32-character name is 123 bytes
		// and is rejected.
		if (Encoding.UTF8.GetByteCount(transportAddress) > MaxUnixSocketPathLength)
		{
			throw new PathTooLongException("The MCP transport path exceeds the macOS Unix-domain socket limit.");
		}

		return transportAddress;
	}

	internal static string GetDarwinUserTempDirectory()
	{
		// With a null buffer, confstr returns the size needed, including the terminating NUL; 0
		// means failure or an unknown name.
		nuint length = Confstr(DarwinUserTempDirectory, IntPtr.Zero, 0);

		if (length is 0 || length > MaxDarwinUserTempDirectoryLength)
		{
			throw new InvalidOperationException("Cannot resolve the macOS per-user temporary directory.");
		}

		byte[] buffer = new byte[(int)length];
		nuint resultLength = Confstr(DarwinUserTempDirectory, buffer, length);

		// A different length means the value changed between the two calls.
		if (resultLength != length)
		{
			throw new InvalidOperationException("Cannot resolve the macOS per-user temporary directory.");
		}

		// The last byte must be the NUL terminator, which is dropped when the string is decoded.
		if (buffer[^1] != 0)
		{
			throw new InvalidOperationException("Cannot resolve the macOS per-user temporary directory.");
		}

		string temporaryDirectory = Encoding.UTF8.GetString(buffer, 0, buffer.Length - 1);

		if (!Path.IsPathRooted(temporaryDirectory))
		{
			throw new InvalidOperationException("Cannot resolve the macOS per-user temporary directory.");
		}

		return temporaryDirectory;
	}
}
