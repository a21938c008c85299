/*
 * JSON record shape with a version, a public key and an encrypted asymmetric key, each required
 * when read.
 */
using System.Text.Json.Serialization;

namespace MailClient.Sync.Crypto;

internal sealed class ProtectedAsymmetricKeyJsonModel
{
    [JsonRequired]
    public required int Version { get; init; }

    [JsonRequired]
    public required string PublicKey { get; init; }

    [JsonRequired]
    public required string EncryptedAsymmetricKey { get; init; }
}
