using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;

namespace MailClient.MCP;

/// <summary>
/// Logger factory of the MCP server: every logger writes its entries, with their category and
/// level, to the program's trace output.
/// </summary>
internal sealed class McpLoggerFactory : ILoggerFactory
{
	public ILogger CreateLogger(string categoryName)
	{
		return new TraceLogger(categoryName);
	}

	public void AddProvider(ILoggerProvider provider)
	{
		// The entries go to the trace output only; other providers are not joined.
	}

	public void Dispose()
	{
	}

	private sealed class TraceLogger(string categoryName) : ILogger
	{
		public IDisposable? BeginScope<TState>(TState state) where TState : notnull
		{
			return null;
		}

		public bool IsEnabled(LogLevel logLevel)
		{
			return logLevel != LogLevel.None;
		}

		public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
		{
			if (!IsEnabled(logLevel))
			{
				return;
			}

			string message = formatter(state, exception);
			Trace.WriteLine(exception == null ? $"{logLevel}: {message}" : $"{logLevel}: {message} {exception}", categoryName);
		}
	}
}
