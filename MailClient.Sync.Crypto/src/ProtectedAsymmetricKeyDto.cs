using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text.Json.Serialization;

namespace MailClient.Sync.Crypto;

/// <summary>
/// Represents a protected asymmetric key with a version, public key, and encrypted asymmetric key.
/// </summary>
public sealed class ProtectedAsymmetricKeyDto
{
    /// <summary>
    /// Bump this when the JSON layout changes; FromJson rejects any version above it, so older
    /// readers refuse newer payloads instead of misreading them.
    /// </summary>
    public const int CurrentVersion = 1;

    /// <summary>
    /// Initializes a new instance of the <see cref="ProtectedAsymmetricKeyDto"/> class with the specified encrypted
    /// asymmetric key, public key, and version.
    /// </summary>
    /// <param name="encryptedAsymmetricKey">The encrypted asymmetric key associated with the public key.</param>
    /// <param name="publicKey">The public key component of the asymmetric key pair.</param>
    /// <param name="version">The version of the key material format.</param>
    [JsonConstructor]
    public ProtectedAsymmetricKeyDto(string encryptedAsymmetricKey, string publicKey, int version = CurrentVersion)
    {
        this.EncryptedAsymmetricKey = encryptedAsymmetricKey;
        this.PublicKey = publicKey;
        this.Version = version;
    }

    /// <summary>
    /// Gets the version number associated with this instance.
    /// </summary>
    [JsonPropertyOrder(0)]
    public int Version { get; }

    /// <summary>
    /// Gets the public key associated with this instance.
    /// </summary>
    [JsonPropertyOrder(1)]
    public string PublicKey { get; }

    /// <summary>
    /// Gets the encrypted asymmetric key associated with this instance.
    /// </summary>
    /// <value>A string containing the encrypted asymmetric key. This property is read-only.</value>
    [JsonPropertyOrder(2)]
    public string EncryptedAsymmetricKey { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="ProtectedAsymmetricKeyDto"/> class using the specified protected
    /// asymmetric key.
    /// </summary>
    /// <remarks>The protected key is converted to its encrypted and public key representations
    /// for storage or transmission.</remarks>
    /// <param name="key">The protected asymmetric key to use for initializing the instance. This key provides the encrypted asymmetric key
    /// and public key values.</param>
    public ProtectedAsymmetricKeyDto(ProtectedAsymmetricKey key)
        : this(GetEncryptedAsymmetricKey(key), GetPublicKey(key))
    {
    }

    /// <summary>
    /// Parses a protected asymmetric key DTO from a serialized JSON payload.
    /// </summary>
    /// <param name="json">The serialized JSON payload.</param>
    /// <returns>The parsed <see cref="ProtectedAsymmetricKeyDto"/>.</returns>
    public static ProtectedAsymmetricKeyDto FromJson(string json)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(json);
        ProtectedAsymmetricKeyJsonModel model;

        try
        {
            // A JSON literal "null" deserializes to null rather than throwing, so it is turned
            // into the same ArgumentException as malformed JSON.
            model = System.Text.Json.JsonSerializer.Deserialize(json, InternalCryptographyJsonContext.Default.ProtectedAsymmetricKeyJsonModel)
                ?? throw new ArgumentException("Invalid protected key JSON.", nameof(json));
        }
        catch (System.Text.Json.JsonException exception)
        {
            // Malformed JSON is rethrown as ArgumentException so callers handle one exception type
            // for every bad payload, with the parser error kept as the inner exception.
            throw new ArgumentException("Invalid protected key JSON.", nameof(json), exception);
        }

        // Versions start at 1; zero, negative values and versions newer than this code understands
        // are all rejected.
        if (model.Version <= 0 || model.Version > CurrentVersion)
        {
            throw new ArgumentException("Unsupported protected key version.", nameof(json));
        }

        // The properties are only checked for presence here; whether they are valid Base64 is not
        // known until ToProtectedAsymmetricKey decodes them.
        if (string.IsNullOrWhiteSpace(model.PublicKey))
        {
            throw new ArgumentException("Property 'PublicKey' cannot be null or whitespace.", nameof(json));
        }

        if (string.IsNullOrWhiteSpace(model.EncryptedAsymmetricKey))
        {
            throw new ArgumentException("Property 'EncryptedAsymmetricKey' cannot be null or whitespace.", nameof(json));
        }

        return new ProtectedAsymmetricKeyDto(model.EncryptedAsymmetricKey, model.PublicKey, model.Version);
    }

    /// <summary>
    /// Serializes this protected key to JSON.
    /// </summary>
    /// <returns>The serialized JSON payload.</returns>
    public string ToJson()
    {
        // This uses a different generated context from FromJson, which reads through a separate
        // model type so it can validate fields before building the DTO.
        return System.Text.Json.JsonSerializer.Serialize(this, CryptographyJsonContext.Default.ProtectedAsymmetricKeyDto);
    }

    /// <summary>
    /// Reveals the encrypted asymmetric key from the specified protected key and returns it as a Base64-encoded
    /// string.
    /// </summary>
    /// <remarks>This method exposes the encrypted key data in Base64 format for use cases such as
    /// serialization or transmission. Call this method only in scenarios where revealing the encrypted key is
    /// necessary and appropriate, as it may expose sensitive information.</remarks>
    /// <param name="key">The protected asymmetric key containing the encrypted asymmetric key to reveal. Must not be null.</param>
    /// <returns>A Base64-encoded string representing the encrypted asymmetric key.</returns>
    /// <exception cref="InvalidOperationException">Thrown if the encrypted asymmetric key cannot be revealed from the provided protected key.</exception>
    private static string GetEncryptedAsymmetricKey(ProtectedAsymmetricKey key)
    {
        // The reveal callback cannot return a value, so the Base64 text is passed out through this
        // box; a null Value after the call means the callback never ran.
        StrongBox<string> encryptedAsymmetricKeyBox = new();
        key.EncryptedAsymmetricKey.RevealAndUse(encryptedAsymmetricKeyBox, static (span, state) =>
        {
            state.Value = Convert.ToBase64String(span.ToArray());
        });

        return encryptedAsymmetricKeyBox.Value ?? throw new InvalidOperationException("Failed to reveal encrypted asymmetric key.");
    }

    /// <summary>
    /// Reveals the public key from the specified protected asymmetric key and returns it as a Base64-encoded string.
    /// </summary>
    /// <remarks>This method exposes the public key data in a Base64-encoded format for use cases
    /// such as serialization or transmission.</remarks>
    /// <param name="key">The protected asymmetric key from which to retrieve the public key. Must not be null.</param>
    /// <returns>A Base64-encoded string representing the public key.</returns>
    /// <exception cref="InvalidOperationException">Thrown if the public key cannot be revealed from the provided protected key.</exception>
    private static string GetPublicKey(ProtectedAsymmetricKey key)
    {
        StrongBox<string> publicKeyBox = new();
        // Same pattern as GetEncryptedAsymmetricKey: the box carries the Base64 string out of the
        // callback.
        key.PublicKey.RevealAndUse(publicKeyBox, static (span, state) =>
        {
            state.Value = Convert.ToBase64String(span.ToArray());
        });

        return publicKeyBox.Value ?? throw new InvalidOperationException("Failed to reveal public key.");
    }

    /// <summary>
    /// Converts the current encrypted and public key components into a protected asymmetric key instance.
    /// </summary>
    /// <returns>A new instance of <see cref="ProtectedAsymmetricKey"/> containing protected representations of this object's
    /// encrypted and public key values.</returns>
    public ProtectedAsymmetricKey ToProtectedAsymmetricKey()
    {
        // Both arrays start empty so the finally block can wipe them even when the first decode
        // throws before either is assigned.
        byte[] encryptedAsymmetricKeyBytes = Array.Empty<byte>();
        byte[] publicKeyBytes = Array.Empty<byte>();

        try
        {
            encryptedAsymmetricKeyBytes = Convert.FromBase64String(EncryptedAsymmetricKey);
            // If the public key is invalid Base64, this throws FormatException and the already
            // decoded encrypted key bytes are still wiped in finally.
            publicKeyBytes = Convert.FromBase64String(PublicKey);
            return new ProtectedAsymmetricKey(encryptedAsymmetricKeyBytes, publicKeyBytes);
        }
        finally
        {
            // The temporary arrays are zeroed after use, including on success, so decoded key
            // material does not stay on the managed heap.
            CryptographicOperations.ZeroMemory(encryptedAsymmetricKeyBytes);
            CryptographicOperations.ZeroMemory(publicKeyBytes);
        }
    }

    /// <summary>
    /// Determines whether the specified object is equal to the current instance by comparing version, public key, and
    /// encrypted asymmetric key values.
    /// </summary>
    /// <param name="obj">The object to compare with the current instance.</param>
    /// <returns>true if the specified object is equal to the current instance; otherwise, false.</returns>
    public override bool Equals(object? obj)
    {
        // Ordinal comparison matches the exact Base64 text, so two encodings that decode to the
        // same bytes but differ in text are not equal.
        return obj is ProtectedAsymmetricKeyDto other
            && Version == other.Version
            && string.Equals(PublicKey, other.PublicKey, StringComparison.Ordinal)
            && string.Equals(EncryptedAsymmetricKey, other.EncryptedAsymmetricKey, StringComparison.Ordinal);
    }

    /// <summary>
    /// Returns a hash code for the current instance based on its version, public key, and encrypted asymmetric key.
    /// </summary>
    /// <remarks>The hash code is computed using the values of the Version, PublicKey, and
    /// EncryptedAsymmetricKey properties. This method is suitable for use in hashing-based collections such as
    /// dictionaries and hash sets.</remarks>
    /// <returns>An integer hash code that represents the current object. The value is consistent for the same state of the
    /// object.</returns>
    public override int GetHashCode()
    {
        return HashCode.Combine(Version, PublicKey, EncryptedAsymmetricKey);
    }
}
