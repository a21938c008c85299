using System;

namespace MailClient.Sync.Crypto;

/// <summary>
/// The user's own symmetric key: a 32-byte encryption key and a 16-byte IV.
/// </summary>
public class UserSymmetricKey : SymmetricKey
{
    public UserSymmetricKey(ReadOnlySpan<byte> key, ReadOnlySpan<byte> iv)
        : base(key, iv)
    {
    }
}
