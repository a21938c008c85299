/*
 * Keeps a user's private and public key bytes in two Secrets that this object owns; it releases
 * both on the first Dispose call and hides them from ToString.
 */
using System;
using System.Buffers;

namespace MailClient.Sync.Crypto;

public class UserAsymmetricKey : IDisposable
{
    private bool _disposed;

    public UserAsymmetricKey(ReadOnlySpan<byte> privateKey, ReadOnlySpan<byte> publicKey)
    {
        PrivateKey = new Secret<byte>(privateKey);
        PublicKey = new Secret<byte>(publicKey);
    }

    public Secret<byte> PrivateKey { get; }

    public Secret<byte> PublicKey { get; }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // Repeat calls return early, so each Secret is disposed at most once.
        if (_disposed)
            return;

        if (disposing)
        {
            PrivateKey.Dispose();
            PublicKey.Dispose();
        }

        _disposed = true;
    }

    public override string ToString()
    {
        return "<protected asymmetric key data>";
    }
}
