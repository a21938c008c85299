/*
 * Starts a stopwatch when an instance is created and stops it on Dispose, so a using block
 * brackets the span.
 */
using System;
using System.Diagnostics;

namespace MailClient.Utils;

public class StopwatchScope : IDisposable
{
	private Stopwatch stopwatch;
	private string context;

	public StopwatchScope(string context)
	{
		this.context = context;
		stopwatch = new Stopwatch();
		stopwatch.Start();
	}

	public void Dispose()
	{
		stopwatch.Stop();
	}
}
