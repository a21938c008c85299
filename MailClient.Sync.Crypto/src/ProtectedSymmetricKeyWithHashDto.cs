/*
 * Pairs a protected symmetric key's DTO with a hash string. The key-based constructor converts the
 * key to its DTO first, while JSON reading uses the DTO constructor directly.
 */
using System.Text.Json.Serialization;

namespace MailClient.Sync.Crypto;

public sealed class ProtectedSymmetricKeyWithHashDto
{
    public ProtectedSymmetricKeyDto Value { get; }
    public string Hash { get; }

    public ProtectedSymmetricKeyWithHashDto(ProtectedSymmetricKey value, string hash)
        : this(new ProtectedSymmetricKeyDto(value), hash)
    {
    }

    [JsonConstructor]
    public ProtectedSymmetricKeyWithHashDto(ProtectedSymmetricKeyDto value, string hash)
    {
        Value = value;
        Hash = hash;
    }
}
