/*
 * JSON shape read by ProtectedSymmetricKeyDto.FromJson, where both fields must be present or
 * deserialization fails.
 */
using System.Text.Json.Serialization;

namespace MailClient.Sync.Crypto;

internal sealed class ProtectedSymmetricKeyJsonModel
{
    [JsonRequired]
    public required int Version { get; init; }

    [JsonRequired]
    public required string EncryptedSymmetricKey { get; init; }
}
