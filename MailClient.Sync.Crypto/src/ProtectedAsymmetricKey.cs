/*
 * Pairs an encrypted asymmetric key with its public key, each held in its own Secret owned by this
 * object; one Dispose call releases both, and ToString returns a placeholder instead of either
 * value.
 */
using System;
using System.Buffers;

namespace MailClient.Sync.Crypto;

public class ProtectedAsymmetricKey : IDisposable
{
    private bool _disposed;

    public ProtectedAsymmetricKey(ReadOnlySpan<byte> encryptedAsymmetricKey, ReadOnlySpan<byte> publicKey)
    {
        EncryptedAsymmetricKey = new Secret<byte>(encryptedAsymmetricKey);
        PublicKey = new Secret<byte>(publicKey);
    }

    public Secret<byte> EncryptedAsymmetricKey { get; }

    public Secret<byte> PublicKey { get; }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // Later calls stop here, so neither Secret is disposed twice.
        if (_disposed)
            return;

        if (disposing)
        {
            EncryptedAsymmetricKey.Dispose();
            PublicKey.Dispose();
        }

        _disposed = true;
    }

    public override string ToString()
    {
        return "<protected asymmetric key data>";
    }
}
