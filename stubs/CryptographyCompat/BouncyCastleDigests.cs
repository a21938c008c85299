// Part of the BouncyCastle-backed cryptography replacement: maps .NET hash names to BouncyCastle digests.
using System;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;

namespace System.Security.Cryptography;

internal static class BouncyCastleDigests
{
    internal static IDigest Create(HashAlgorithmName name)
    {
        if (name == HashAlgorithmName.SHA256)
            return new Sha256Digest();
        if (name == HashAlgorithmName.SHA384)
            return new Sha384Digest();
        if (name == HashAlgorithmName.SHA512)
            return new Sha512Digest();
        if (name == HashAlgorithmName.SHA1)
            return new Sha1Digest();
        // MD5 throws here, though .NET's HKDF accepts it.
        throw new CryptographicException($"'{name.Name}' is not a known hash algorithm.");
    }

    internal static byte[] Hash(HashAlgorithmName name, byte[] data)
    {
        IDigest digest = Create(name);
        digest.BlockUpdate(data, 0, data.Length);
        byte[] hash = new byte[digest.GetDigestSize()];
        digest.DoFinal(hash, 0);
        return hash;
    }
}
