/*
 * Packs a symmetric key and its IV into one versioned byte layout and reads it back. The layout is
 * a version byte, a little-endian 32-bit key length, the key bytes, a little-endian 32-bit IV
 * length, then the IV bytes. Callers size the buffer with GetSerializedKeyLength before calling
 * Serialize, which writes only that many leading bytes. Deserialize accepts only version 1 with a
 * 32-byte key and a 16-byte IV, so any payload it accepts is exactly 57 bytes long.
 */
using System.Buffers.Binary;
using System.Security.Cryptography;

namespace MailClient.Sync.Crypto;

internal static class SymmetricKeySerializer
{
    private const byte CurrentVersion = 1;
    private const int CurrentKeyLength = 32;
    private const int CurrentIvLength = 16;

    public static int GetSerializedKeyLength(SymmetricKey key)
    {
        // The length is one version byte plus two 4-byte length prefixes plus both bodies. For a
        // 32-byte key and a 16-byte IV this is 1 + 4 + 32 + 4 + 16 = 57.
        return checked(sizeof(byte)
            + sizeof(int)
            + key.Key.GetLength()
            + sizeof(int)
            + key.Iv.GetLength());
    }

    public static void Serialize(SymmetricKey key, Span<byte> destination)
    {
        int keyLength = key.Key.GetLength();
        int ivLength = key.Iv.GetLength();
        int requiredLength = GetSerializedKeyLength(key);

        if (destination.Length < requiredLength)
        {
            throw new InvalidOperationException("Destination is too small to hold the serialized key.");
        }

        // Key bytes are written straight into the caller's buffer. If any step below fails, the
        // catch zeroes the whole destination, not just the prefix written so far, before
        // rethrowing.
        try
        {
            destination[0] = CurrentVersion;
            BinaryPrimitives.WriteInt32LittleEndian(destination.Slice(1, sizeof(int)), keyLength);

            int copiedKeyLength = key.Key.RevealInto(destination.Slice(5, keyLength));
            if (copiedKeyLength != keyLength)
            {
                throw new InvalidOperationException("Failed to read symmetric key.");
            }

            // Offset 5 is the version byte plus the key length prefix, so for a 32-byte key the IV
            // length prefix starts at byte 37.
            int ivLengthOffset = 5 + keyLength;
            BinaryPrimitives.WriteInt32LittleEndian(destination.Slice(ivLengthOffset, sizeof(int)), ivLength);

            int copiedIvLength = key.Iv.RevealInto(destination.Slice(ivLengthOffset + sizeof(int), ivLength));
            if (copiedIvLength != ivLength)
            {
                throw new InvalidOperationException("Failed to read symmetric IV.");
            }
        }
        catch
        {
            CryptographicOperations.ZeroMemory(destination);
            throw;
        }
    }

    public static UserSymmetricKey Deserialize(ReadOnlySpan<byte> payload)
    {
        // Anything shorter than the version byte and both length prefixes (9 bytes) is rejected
        // before any field is read.
        if (payload.Length < sizeof(byte) + sizeof(int) + sizeof(int))
        {
            throw new InvalidOperationException("Protected symmetric key payload is too short.");
        }

        if (payload[0] != CurrentVersion)
        {
            throw new InvalidOperationException("Unsupported protected symmetric key payload version.");
        }

        int keyLength = BinaryPrimitives.ReadInt32LittleEndian(payload.Slice(1, sizeof(int)));
        if (keyLength != CurrentKeyLength)
        {
            throw new InvalidOperationException("Protected symmetric key payload has an invalid key length.");
        }

        int keyOffset = sizeof(byte) + sizeof(int);
        int ivLengthOffset = checked(keyOffset + keyLength);
        if (payload.Length < checked(ivLengthOffset + sizeof(int)))
        {
            throw new InvalidOperationException("Protected symmetric key payload is truncated before the IV length.");
        }

        int ivLength = BinaryPrimitives.ReadInt32LittleEndian(payload.Slice(ivLengthOffset, sizeof(int)));
        if (ivLength != CurrentIvLength)
        {
            throw new InvalidOperationException("Protected symmetric key payload has an invalid IV length.");
        }

        int ivOffset = checked(ivLengthOffset + sizeof(int));
        int expectedLength = checked(ivOffset + ivLength);
        // The length must match exactly, so bytes left over after the IV are rejected as well as
        // missing ones.
        if (payload.Length != expectedLength)
        {
            throw new InvalidOperationException("Protected symmetric key payload has an invalid total length.");
        }

        return new AesGcmUserSymmetricKey(payload.Slice(keyOffset, keyLength), payload.Slice(ivOffset, ivLength));
    }
}
