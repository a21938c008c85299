// Replacement for .NET's RSA.ExportRSAPrivateKey/ExportRSAPublicKey (PKCS#1 DER), which .NET Framework
// 4.8 and Mono 6.8 lack: extension methods that read the key parameters and let BouncyCastle encode them.
using System;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Math;

namespace System.Security.Cryptography;

public static class RSAKeyExport
{
    public static byte[] ExportRSAPrivateKey(this RSA rsa)
    {
        RSAParameters p = rsa.ExportParameters(true);
        return new RsaPrivateKeyStructure(
            Positive(p.Modulus), Positive(p.Exponent), Positive(p.D), Positive(p.P), Positive(p.Q),
            Positive(p.DP), Positive(p.DQ), Positive(p.InverseQ)).GetDerEncoded();
    }

    public static byte[] ExportRSAPublicKey(this RSA rsa)
    {
        RSAParameters p = rsa.ExportParameters(false);
        return new RsaPublicKeyStructure(Positive(p.Modulus), Positive(p.Exponent)).GetDerEncoded();
    }

    private static BigInteger Positive(byte[] bigEndian) => new BigInteger(1, bigEndian);
}
