/*
 * Holds master key bytes in a Secret that this object owns and releases on disposal; ToString
 * never shows the bytes.
 */
using System;
using System.Buffers;

namespace MailClient.Sync.Crypto;

public class MasterKey : IDisposable
{
    private bool _disposed;

    public MasterKey(ReadOnlySpan<byte> value)
    {
        Value = new Secret<byte>(value);
    }

    public Secret<byte> Value { get; }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // A repeat Dispose returns here, so Value is disposed at most once.
        if (_disposed)
            return;

        // When disposing is false, only the flag is set.
        if (disposing) Value.Dispose();

        _disposed = true;
    }

    public override string ToString()
    {
        return "<protected master key data>";
    }
}
