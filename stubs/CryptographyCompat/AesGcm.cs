// Replacement for .NET's System.Security.Cryptography.AesGcm, which neither .NET Framework 4.8 nor
// Mono 6.8 has: AES in Galois/Counter Mode, handed to BouncyCastle's GcmBlockCipher.
using System;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

namespace System.Security.Cryptography;

/// <summary>
/// Has only the span overloads of Encrypt and Decrypt, and no IsSupported, NonceByteSizes,
/// TagByteSizes or TagSizeInBytes members, unlike .NET's AesGcm, which also offers byte-array
/// overloads and these static and instance properties.
/// </summary>
public sealed class AesGcm : IDisposable
{
    private byte[] _key;
    private readonly int _tagSizeInBytes;

    public AesGcm(ReadOnlySpan<byte> key, int tagSizeInBytes)
    {
        if (key.Length != 16 && key.Length != 24 && key.Length != 32)
            throw new CryptographicException("Specified key is not a valid size for this algorithm.");
        if (tagSizeInBytes < 12 || tagSizeInBytes > 16)
            throw new ArgumentException("The specified tag is not a valid size for this algorithm.", nameof(tagSizeInBytes));
        _key = key.ToArray();
        _tagSizeInBytes = tagSizeInBytes;
    }

    public void Encrypt(ReadOnlySpan<byte> nonce, ReadOnlySpan<byte> plaintext, Span<byte> ciphertext, Span<byte> tag, ReadOnlySpan<byte> associatedData = default)
    {
        CheckSizes(plaintext.Length, ciphertext.Length, tag.Length);
        GcmBlockCipher cipher = CreateCipher(true, nonce, associatedData);
        byte[] output = new byte[cipher.GetOutputSize(plaintext.Length)];
        int length = cipher.ProcessBytes(plaintext.ToArray(), 0, plaintext.Length, output, 0);
        cipher.DoFinal(output, length);
        // BouncyCastle appends the tag to the ciphertext.
        output.AsSpan(0, plaintext.Length).CopyTo(ciphertext);
        output.AsSpan(plaintext.Length, _tagSizeInBytes).CopyTo(tag);
        Array.Clear(output, 0, output.Length);
    }

    public void Decrypt(ReadOnlySpan<byte> nonce, ReadOnlySpan<byte> ciphertext, ReadOnlySpan<byte> tag, Span<byte> plaintext, ReadOnlySpan<byte> associatedData = default)
    {
        CheckSizes(plaintext.Length, ciphertext.Length, tag.Length);
        GcmBlockCipher cipher = CreateCipher(false, nonce, associatedData);
        byte[] input = new byte[ciphertext.Length + tag.Length];
        ciphertext.CopyTo(input);
        tag.CopyTo(input.AsSpan(ciphertext.Length));
        byte[] output = new byte[cipher.GetOutputSize(input.Length)];
        try
        {
            int length = cipher.ProcessBytes(input, 0, input.Length, output, 0);
            cipher.DoFinal(output, length);
            output.AsSpan(0, ciphertext.Length).CopyTo(plaintext);
        }
        catch (InvalidCipherTextException)
        {
            plaintext.Clear();
            throw new AuthenticationTagMismatchException();
        }
        finally
        {
            Array.Clear(output, 0, output.Length);
        }
    }

    public void Dispose()
    {
        if (_key != null)
            Array.Clear(_key, 0, _key.Length);
        _key = null;
    }

    private GcmBlockCipher CreateCipher(bool forEncryption, ReadOnlySpan<byte> nonce, ReadOnlySpan<byte> associatedData)
    {
        if (_key == null)
            throw new ObjectDisposedException(nameof(AesGcm));
        if (nonce.Length != 12)
            throw new ArgumentException("The specified nonce is not a valid size for this algorithm.", nameof(nonce));
        GcmBlockCipher cipher = new GcmBlockCipher(AesUtilities.CreateEngine());
        cipher.Init(forEncryption, new AeadParameters(new KeyParameter(_key), _tagSizeInBytes * 8, nonce.ToArray(), associatedData.ToArray()));
        return cipher;
    }

    private void CheckSizes(int plaintextLength, int ciphertextLength, int tagLength)
    {
        if (plaintextLength != ciphertextLength)
            throw new ArgumentException("Plaintext and ciphertext must have the same length.");
        if (tagLength != _tagSizeInBytes)
            throw new ArgumentException("The specified tag is not a valid size for this algorithm.");
    }
}

/// <summary>
/// Thrown by <see cref="AesGcm.Decrypt"/> when the key, the associated data or any byte is wrong.
/// </summary>
public class AuthenticationTagMismatchException : CryptographicException
{
    public AuthenticationTagMismatchException()
        : base("The computed authentication tag did not match the input authentication tag.")
    {
    }
}
