/*
 * Splits a 64-byte stretched master key into two 32-byte Secrets, an encryption key and a MAC key,
 * and disposes both together on the first Dispose call.
 */
using System;
using System.Buffers;

namespace MailClient.Sync.Crypto;

public class StretchedMasterKey : IDisposable
{
    private bool _disposed;

    public StretchedMasterKey(ReadOnlySpan<byte> data)
    {
        // Any other length, such as 63 or 65 bytes, throws before any Secret is created.
        if (data.Length != 64)
            throw new ArgumentException("The byte array must be 64 bytes long.", nameof(data));

        // Bytes 0–31 become the encryption key and bytes 32–63 the MAC key.
        EncryptionKey = new Secret<byte>(data.Slice(0, 32));
        MacKey = new Secret<byte>(data[32..]);
    }

    public Secret<byte> EncryptionKey { get; }

    public Secret<byte> MacKey { get; }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (_disposed)
            return;

        if (disposing)
        {
            EncryptionKey.Dispose();
            MacKey.Dispose();
        }

        _disposed = true;
    }
}
