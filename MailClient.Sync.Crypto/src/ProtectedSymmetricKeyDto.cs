/*
 * Converts a protected symmetric key to and from a versioned JSON form that holds its encrypted
 * bytes as Base64 text. Reading goes through a separate internal model with required fields, then
 * checks the version range and a non-blank key before building the DTO. Writing serializes the DTO
 * itself through a different JSON context. The Base64 text comes from revealing the key's bytes
 * inside a callback, and turning it back decodes into a temporary array that is zeroed once the
 * new key is built. Equality compares the version and the key text ordinally.
 */
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MailClient.Sync.Crypto;

public sealed class ProtectedSymmetricKeyDto
{
    public const int CurrentVersion = 1;

    /// <summary>
    /// Initializes a new instance of <see cref="ProtectedSymmetricKeyDto"/> with the specified encrypted key and version.
    /// </summary>
    [JsonConstructor]
    public ProtectedSymmetricKeyDto(string encryptedSymmetricKey, int version = CurrentVersion)
    {
        EncryptedSymmetricKey = encryptedSymmetricKey;
        Version = version;
    }

    /// <summary>
    /// Property order puts Version ahead of EncryptedSymmetricKey in the JSON that ToJson writes.
    /// </summary>
    [JsonPropertyOrder(0)]
    public int Version { get; }

    [JsonPropertyOrder(1)]
    public string EncryptedSymmetricKey { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="ProtectedSymmetricKeyDto"/> class using the specified <paramref name="key"/>.
    /// </summary>
    public ProtectedSymmetricKeyDto(ProtectedSymmetricKey key) : this(GetEncryptedSymmetricKey(key), CurrentVersion)
    {
    }

    /// <summary>
    /// Deserializes a JSON message into a <see cref="ProtectedSymmetricKeyDto"/>.
    /// </summary>
    /// <param name="json">The JSON message.</param>
    /// <returns>An instance of ProtectedSymmetricKeyDto representing the deserialized message.</returns>
    public static ProtectedSymmetricKeyDto FromJson(string json)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(json);
        ProtectedSymmetricKeyJsonModel? message;
        try
        {
            // A JSON literal null makes Deserialize return null, while malformed JSON or a missing
            // required property throws JsonException, and both cases are reported as
            // ArgumentException on json.
            message = JsonSerializer.Deserialize(
                json,
                InternalCryptographyJsonContext.Default.ProtectedSymmetricKeyJsonModel)
                    ?? throw new ArgumentException("Invalid protected key JSON.", nameof(json));
        }
        catch (JsonException ex)
        {
            throw new ArgumentException("Invalid protected key JSON.", nameof(json), ex);
        }

        // Only versions 1 through CurrentVersion pass, so with CurrentVersion = 1 a version of 0
        // or 2 is rejected.
        if (message.Version is <= 0 or > CurrentVersion)
        {
            throw new ArgumentException("Unsupported protected key version.", nameof(json));
        }

        // Required only means the property is present, so an empty or whitespace value still has
        // to be caught here.
        if (string.IsNullOrWhiteSpace(message.EncryptedSymmetricKey))
        {
            throw new ArgumentException("Property 'EncryptedSymmetricKey' cannot be null or whitespace.", nameof(json));
        }

        return new ProtectedSymmetricKeyDto(
            message.EncryptedSymmetricKey,
            message.Version);
    }

    /// <summary>
    /// Serializes the current instance to a JSON string.
    /// </summary>
    public string ToJson()
    {
        return JsonSerializer.Serialize(this, CryptographyJsonContext.Default.ProtectedSymmetricKeyDto);
    }

    private static string GetEncryptedSymmetricKey(ProtectedSymmetricKey key)
    {
        // The callback writes the Base64 string into the StrongBox passed as state, which lets the
        // result leave the RevealAndUse scope.
        StrongBox<string> sb = new();
        key.Key.RevealAndUse(sb, (span, state) =>
        {
            state.Value = Convert.ToBase64String(span.ToArray(), Base64FormattingOptions.None);
        });

        // If the callback never ran, Value is still null and this throws.
        return sb.Value ?? throw new InvalidOperationException("Failed to reveal encrypted symmetric key.");
    }

    public ProtectedSymmetricKey ToProtectedSymmetricKey()
    {
        // Starts as an empty array so the finally block has something to zero even when Base64
        // decoding throws.
        byte[] encryptedKey = [];

        try
        {
            encryptedKey = Convert.FromBase64String(EncryptedSymmetricKey);

            return new ProtectedSymmetricKey(encryptedKey);
        }
        finally
        {
            // Wipes the decoded copy whether building the key succeeded or failed.
            CryptographicOperations.ZeroMemory(encryptedKey);
        }
    }

    public override bool Equals(object? obj)
    {
        // Equal only when both the version and the exact Base64 text match, compared ordinally.
        return obj is ProtectedSymmetricKeyDto other &&
               Version == other.Version &&
               string.Equals(EncryptedSymmetricKey, other.EncryptedSymmetricKey, StringComparison.Ordinal);
    }

    public override int GetHashCode()
    {
        // Hashes the same two fields that Equals compares, so equal instances get equal hash
        // codes.
        return HashCode.Combine(Version, EncryptedSymmetricKey);
    }
}
