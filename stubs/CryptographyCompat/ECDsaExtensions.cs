// Replacement for the .NET 5+ ECDsa members that .NET Framework 4.8 and Mono 6.8 lack: PKCS#8 and
// SubjectPublicKeyInfo export, PEM import, and SignData/VerifyData with a DSASignatureFormat. Extension
// methods over ExportParameters/ImportParameters/SignHash/VerifyHash; BouncyCastle does the encoding.
using System;
using System.IO;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.X509;

namespace System.Security.Cryptography;

public enum DSASignatureFormat
{
    IeeeP1363FixedFieldConcatenation = 0,
    Rfc3279DerSequence = 1,
}

public static class ECDsaExtensions
{
    public static byte[] ExportPkcs8PrivateKey(this ECDsa ecdsa)
    {
        ECParameters p = ecdsa.ExportParameters(true);
        ECPrivateKeyParameters key = new ECPrivateKeyParameters("EC", new BigInteger(1, p.D), BouncyCastleECDsa.ToOid(p.Curve));
        return PrivateKeyInfoFactory.CreatePrivateKeyInfo(key).GetDerEncoded();
    }

    public static byte[] ExportSubjectPublicKeyInfo(this ECDsa ecdsa)
    {
        ECParameters p = ecdsa.ExportParameters(false);
        DerObjectIdentifier oid = BouncyCastleECDsa.ToOid(p.Curve);
        ECPublicKeyParameters key = new ECPublicKeyParameters("EC", ECNamedCurveTable.GetByOid(oid).Curve.CreatePoint(new BigInteger(1, p.Q.X), new BigInteger(1, p.Q.Y)), oid);
        return SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(key).GetDerEncoded();
    }

    /// <summary>
    /// Imports the first "PUBLIC KEY", "PRIVATE KEY" or "EC PRIVATE KEY" PEM block of the text.
    /// </summary>
    public static void ImportFromPem(this ECDsa ecdsa, ReadOnlySpan<char> input)
    {
        object pem;
        try
        {
            // Only the first PEM object is read, so a leading block with another label, such as a
            // certificate, ends in the ArgumentException below and a second key is ignored; .NET's
            // ImportFromPem skips blocks with unsupported labels and throws ArgumentException when
            // the text holds more than one key.
            pem = new PemReader(new StringReader(input.ToString())).ReadObject();
        }
        catch (IOException ex)
        {
            throw new ArgumentException("The PEM text could not be read.", nameof(input), ex);
        }
        if (pem is AsymmetricCipherKeyPair pair)
            pem = pair.Private;
        ECParameters parameters;
        switch (pem)
        {
            case ECPrivateKeyParameters privateKey:
                parameters = new ECParameters
                {
                    Curve = BouncyCastleECDsa.ToCurve(privateKey.PublicKeyParamSet ?? throw new CryptographicException("Only named curves are supported.")),
                    D = privateKey.D.ToByteArrayUnsigned().PadLeft((privateKey.Parameters.Curve.FieldSize + 7) / 8),
                };
                break;
            case ECPublicKeyParameters publicKey:
                int size = (publicKey.Parameters.Curve.FieldSize + 7) / 8;
                parameters = new ECParameters
                {
                    Curve = BouncyCastleECDsa.ToCurve(publicKey.PublicKeyParamSet ?? throw new CryptographicException("Only named curves are supported.")),
                    Q = new ECPoint
                    {
                        X = publicKey.Q.AffineXCoord.ToBigInteger().ToByteArrayUnsigned().PadLeft(size),
                        Y = publicKey.Q.AffineYCoord.ToBigInteger().ToByteArrayUnsigned().PadLeft(size),
                    },
                };
                break;
            default:
                throw new ArgumentException("No supported key formats were found. Check that the input represents the contents of a PEM-encoded key file, not the path to such a file.", nameof(input));
        }
        ecdsa.ImportParameters(parameters);
    }

    public static byte[] SignData(this ECDsa ecdsa, byte[] data, HashAlgorithmName hashAlgorithm, DSASignatureFormat signatureFormat)
    {
        CheckFormat(signatureFormat);
        return ecdsa.SignHash(BouncyCastleDigests.Hash(hashAlgorithm, data));
    }

    public static bool VerifyData(this ECDsa ecdsa, byte[] data, byte[] signature, HashAlgorithmName hashAlgorithm, DSASignatureFormat signatureFormat)
    {
        CheckFormat(signatureFormat);
        return ecdsa.VerifyHash(BouncyCastleDigests.Hash(hashAlgorithm, data), signature);
    }

    /// <summary>SignHash and VerifyHash use the IEEE P1363 form; the DER form is not needed here.</summary>
    private static void CheckFormat(DSASignatureFormat signatureFormat)
    {
        // .NET's ECDsa also signs and verifies in the Rfc3279DerSequence form, which throws
        // NotSupportedException here.
        if (signatureFormat != DSASignatureFormat.IeeeP1363FixedFieldConcatenation)
            throw new NotSupportedException("Only DSASignatureFormat.IeeeP1363FixedFieldConcatenation is supported.");
    }
}
