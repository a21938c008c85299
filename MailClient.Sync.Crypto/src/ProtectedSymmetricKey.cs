using System;
using System.Buffers;

namespace MailClient.Sync.Crypto;

public class ProtectedSymmetricKey : IDisposable
{
    private bool _disposed;

    /// <summary>
    /// encryptedKey is the user symmetric key encrypted with the stretched master key; the master
    /// key HMAC is empty in the current wire format.
    /// </summary>
    public ProtectedSymmetricKey(ReadOnlySpan<byte> encryptedKey, ReadOnlySpan<byte> masterKeyHmac = default)
    {
        Key = new Secret<byte>(encryptedKey);
        MasterKeyHmac = new Secret<byte>(masterKeyHmac);
    }

    public Secret<byte> Key { get; }

    public Secret<byte> MasterKeyHmac { get; }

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
            Key.Dispose();
            MasterKeyHmac.Dispose();
        }

        _disposed = true;
    }

    public override string ToString()
    {
        return "<protected symmetric key data>";
    }
}
