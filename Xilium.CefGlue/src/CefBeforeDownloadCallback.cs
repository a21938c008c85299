namespace Xilium.CefGlue;

using System;

/// <summary>
/// Callback structure used to asynchronously continue a download.
/// </summary>
public sealed class CefBeforeDownloadCallback : IDisposable
{
    /// <summary>
    /// Continue the download.
    /// </summary>
    /// <param name="downloadPath">The full file path for the download.</param>
    /// <param name="showDialog">Set to true to display a Save As dialog.</param>
    public void Continue(string downloadPath, bool showDialog)
    {
    }

    private bool disposedValue;
    /// <summary>
    /// Sets the flag once; later calls leave it unchanged.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            disposedValue = true;
        }
    }

    /// <summary>
    /// Public here, unlike CefAuthCallback, so callers can dispose it directly.
    /// </summary>
    public void Dispose()
    {
        Dispose(disposing: true);
    }
}
