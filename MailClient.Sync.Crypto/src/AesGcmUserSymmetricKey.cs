using System;
using System.Security.Cryptography;

namespace MailClient.Sync.Crypto;

/// <summary>
/// A user symmetric key that keeps an AES-GCM instance built from <see cref="SymmetricKey.Key"/>
/// with a 16-byte tag, so encrypting with it gives the same result as encrypting with Key.
/// </summary>
public class AesGcmUserSymmetricKey : UserSymmetricKey
{
    public AesGcmUserSymmetricKey(ReadOnlySpan<byte> key, ReadOnlySpan<byte> iv)
        : base(key, iv)
    {
        AesGcm = new AesGcm(key, Cryptography.AesGcmTagSize);
    }

    public AesGcm AesGcm { get; }

    protected override void Dispose(bool disposing)
    {
        if (_disposed)
            return;

        if (disposing)
            AesGcm.Dispose();

        base.Dispose(disposing);
    }
}
