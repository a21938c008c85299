namespace Xilium.CefGlue;

using System;

/// <summary>
/// Callback structure used for asynchronous authentication.
/// </summary>
public sealed class CefAuthCallback : IDisposable
{
    /// <summary>
    /// Continue the authentication request.
    /// </summary>
    public void Continue(string username, string password)
    {
        // Null checks run before anything else; an empty string is still accepted.
        if (username == null) throw new ArgumentNullException("username");
        if (password == null) throw new ArgumentNullException("password");
    }

    /// <summary>
    /// Cancel the authentication request.
    /// </summary>
    public void Cancel()
    {
    }


    private bool disposedValue;
    /// <summary>
    /// Runs its body only once; repeat calls do nothing.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            disposedValue = true;
        }
    }

    /// <summary>
    /// Explicit implementation, so Dispose is reached only through an IDisposable reference.
    /// </summary>
    void IDisposable.Dispose()
    {
        Dispose(disposing: true);
    }
}
