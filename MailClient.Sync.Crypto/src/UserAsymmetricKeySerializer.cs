/*
 * Packs a user key pair into one byte layout and reads it back. The layout is a little-endian
 * 32-bit private key length, the private key bytes, a little-endian 32-bit public key length, then
 * the public key bytes. Unlike the symmetric layout, there is no version byte and there are no
 * fixed lengths. Deserialize only checks that both lengths are positive and that together they
 * account for every byte of the payload. Serialize expects a buffer sized with
 * GetSerializedKeyLength.
 */
using System.Buffers.Binary;
using System.Security.Cryptography;

namespace MailClient.Sync.Crypto;

internal static class UserAsymmetricKeySerializer
{
    public static int GetSerializedKeyLength(UserAsymmetricKey key)
    {
        return checked(sizeof(int)
            + key.PrivateKey.GetLength()
            + sizeof(int)
            + key.PublicKey.GetLength());
    }

    public static void Serialize(UserAsymmetricKey key, Span<byte> destination)
    {
        int privateKeyLength = key.PrivateKey.GetLength();
        int publicKeyLength = key.PublicKey.GetLength();
        int requiredLength = GetSerializedKeyLength(key);

        if (destination.Length < requiredLength)
        {
            throw new InvalidOperationException("Destination is too small to hold the serialized key.");
        }

        // If any step below fails, the whole destination, which may already hold private key
        // bytes, is zeroed before the exception is rethrown.
        try
        {
            BinaryPrimitives.WriteInt32LittleEndian(destination.Slice(0, sizeof(int)), privateKeyLength);

            int copiedPrivateKeyLength = key.PrivateKey.RevealInto(destination.Slice(sizeof(int), privateKeyLength));
            if (copiedPrivateKeyLength != privateKeyLength)
            {
                throw new InvalidOperationException("Failed to read private key.");
            }

            int publicKeyLengthOffset = sizeof(int) + privateKeyLength;
            BinaryPrimitives.WriteInt32LittleEndian(destination.Slice(publicKeyLengthOffset, sizeof(int)), publicKeyLength);

            int copiedPublicKeyLength = key.PublicKey.RevealInto(destination.Slice(publicKeyLengthOffset + sizeof(int), publicKeyLength));
            if (copiedPublicKeyLength != publicKeyLength)
            {
                throw new InvalidOperationException("Failed to read public key.");
            }
        }
        catch
        {
            CryptographicOperations.ZeroMemory(destination);
            throw;
        }
    }

    public static UserAsymmetricKey Deserialize(ReadOnlySpan<byte> payload)
    {
        if (payload.Length < sizeof(int) + sizeof(int))
        {
            throw new InvalidOperationException("Protected asymmetric key payload is too short.");
        }

        int privateKeyLength = BinaryPrimitives.ReadInt32LittleEndian(payload.Slice(0, sizeof(int)));
        // The private length is bounded by the bytes left after both 4-byte prefixes. This keeps
        // the checked sums below from overflowing, so bad input gets an InvalidOperationException
        // rather than an OverflowException.
        if (privateKeyLength <= 0 || privateKeyLength > payload.Length - (sizeof(int) + sizeof(int)))
        {
            throw new InvalidOperationException("Protected asymmetric key payload has an invalid private key length.");
        }

        int publicKeyLengthOffset = checked(sizeof(int) + privateKeyLength);
        if (payload.Length < checked(publicKeyLengthOffset + sizeof(int)))
        {
            throw new InvalidOperationException("Protected asymmetric key payload is truncated before the public key length.");
        }

        int publicKeyLength = BinaryPrimitives.ReadInt32LittleEndian(payload.Slice(publicKeyLengthOffset, sizeof(int)));
        if (publicKeyLength <= 0)
        {
            throw new InvalidOperationException("Protected asymmetric key payload has an invalid public key length.");
        }

        int publicKeyOffset = checked(publicKeyLengthOffset + sizeof(int));
        // Comparing against the remaining bytes by subtraction rejects huge lengths before the
        // checked addition on the next step could overflow.
        if (publicKeyLength > payload.Length - publicKeyOffset)
        {
            throw new InvalidOperationException("Protected asymmetric key payload has an invalid total length.");
        }

        int expectedLength = checked(publicKeyOffset + publicKeyLength);
        // For example, a 20-byte payload with a private length of 10 puts the public length prefix
        // at byte 14 and the public key at byte 18, so the public length must be exactly 2.
        if (payload.Length != expectedLength)
        {
            throw new InvalidOperationException("Protected asymmetric key payload has an invalid total length.");
        }

        return new UserAsymmetricKey(
            payload.Slice(sizeof(int), privateKeyLength),
            payload.Slice(publicKeyOffset, publicKeyLength));
    }
}
