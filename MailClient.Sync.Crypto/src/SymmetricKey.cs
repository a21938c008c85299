/*
 * Holds a symmetric key and its IV as two owned Secrets that are disposed together, once; ToString
 * returns a placeholder.
 */
using System;
using System.Buffers;

namespace MailClient.Sync.Crypto;

public class SymmetricKey : IDisposable
{
    /// <summary>
    /// Protected so derived types that override Dispose(bool) can see whether disposal has already
    /// run.
    /// </summary>
    protected bool _disposed;

    public SymmetricKey(ReadOnlySpan<byte> key, ReadOnlySpan<byte> iv)
    {
        Key = new Secret<byte>(key);
        Iv = new Secret<byte>(iv);
    }

    public Secret<byte> Key { get; }

    public Secret<byte> Iv { get; }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (_disposed)
            return;

        // The Secrets are released only on the Dispose path, not when disposing is false.
        if (disposing)
        {
            Key.Dispose();
            Iv.Dispose();
        }

        _disposed = true;
    }

    public override string ToString()
    {
        return "<protected symmetric key data>";
    }
}
