// Replacement for .NET's System.Security.Cryptography.HKDF (RFC 5869), which .NET Framework 4.8 and
// Mono 6.8 lack: Extract and Expand, handed to BouncyCastle's HMac and HkdfBytesGenerator.
using System;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Macs;
using Org.BouncyCastle.Crypto.Parameters;

namespace System.Security.Cryptography;

public static class HKDF
{
    public static byte[] Extract(HashAlgorithmName hashAlgorithmName, byte[] ikm, byte[] salt = null)
    {
        HMac hmac = new HMac(BouncyCastleDigests.Create(hashAlgorithmName));
        // An absent salt is a zero-filled salt of hash length (RFC 5869, 2.2).
        hmac.Init(new KeyParameter(salt != null && salt.Length > 0 ? salt : new byte[hmac.GetMacSize()]));
        hmac.BlockUpdate(ikm, 0, ikm.Length);
        byte[] prk = new byte[hmac.GetMacSize()];
        hmac.DoFinal(prk, 0);
        return prk;
    }

    public static byte[] Expand(HashAlgorithmName hashAlgorithmName, byte[] prk, int outputLength, byte[] info = null)
    {
        HkdfBytesGenerator generator = new HkdfBytesGenerator(BouncyCastleDigests.Create(hashAlgorithmName));
        generator.Init(HkdfParameters.SkipExtractParameters(prk, info));
        byte[] output = new byte[outputLength];
        generator.GenerateBytes(output, 0, outputLength);
        return output;
    }
}
