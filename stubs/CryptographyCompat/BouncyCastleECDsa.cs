// Replacement for the ECDsa that ECDsa.Create() returns on .NET: on Mono 6.8 ECDsa.Create() throws
// NotImplementedException, so callers construct this BouncyCastle-backed ECDsa instead. It holds a key
// on a named NIST curve (a new key is P-521, as ECDsa.Create() gives on .NET), signs and verifies hashes
// in the IEEE P1363 form (r||s) and imports and exports ECParameters.
using System;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using BcECPoint = Org.BouncyCastle.Math.EC.ECPoint;

namespace System.Security.Cryptography;

public sealed class BouncyCastleECDsa : ECDsa
{
    private static readonly SecureRandom Random = new SecureRandom();

    private DerObjectIdentifier _curveOid;
    private ECDomainParameters _domain;
    private ECPrivateKeyParameters _privateKey;
    private ECPublicKeyParameters _publicKey;

    public BouncyCastleECDsa()
    {
        LegalKeySizesValue = new[] { new KeySizes(256, 384, 128), new KeySizes(521, 521, 0) };
        KeySizeValue = 521;
    }

    public override int KeySize
    {
        get { return KeySizeValue; }
        set
        {
            // A new size drops the key; the next use generates one on the matching curve.
            if (value == KeySizeValue)
                return;
            base.KeySize = value;
            _privateKey = null;
            _publicKey = null;
        }
    }

    public override byte[] SignHash(byte[] hash)
    {
        EnsureKey();
        if (_privateKey == null)
            throw new CryptographicException("The key does not contain a private key.");
        ECDsaSigner signer = new ECDsaSigner();
        signer.Init(true, new ParametersWithRandom(_privateKey, Random));
        BigInteger[] rs = signer.GenerateSignature(hash);
        int size = FieldSize;
        byte[] signature = new byte[2 * size];
        rs[0].ToByteArrayUnsigned().PadLeft(size).CopyTo(signature, 0);
        rs[1].ToByteArrayUnsigned().PadLeft(size).CopyTo(signature, size);
        return signature;
    }

    public override bool VerifyHash(byte[] hash, byte[] signature)
    {
        EnsureKey();
        int size = FieldSize;
        // A null signature gives false here, whereas .NET's ECDsa throws ArgumentNullException for
        // it; a signature of the wrong length gives false in both.
        if (signature == null || signature.Length != 2 * size)
            return false;
        ECDsaSigner signer = new ECDsaSigner();
        signer.Init(false, _publicKey);
        return signer.VerifySignature(hash, new BigInteger(1, signature, 0, size), new BigInteger(1, signature, size, size));
    }

    public override ECParameters ExportParameters(bool includePrivateParameters)
    {
        EnsureKey();
        if (includePrivateParameters && _privateKey == null)
            throw new CryptographicException("The key does not contain a private key.");
        BcECPoint q = _publicKey.Q.Normalize();
        int size = FieldSize;
        return new ECParameters
        {
            Curve = ToCurve(_curveOid),
            Q = new ECPoint
            {
                X = q.AffineXCoord.ToBigInteger().ToByteArrayUnsigned().PadLeft(size),
                Y = q.AffineYCoord.ToBigInteger().ToByteArrayUnsigned().PadLeft(size),
            },
            D = includePrivateParameters ? _privateKey.D.ToByteArrayUnsigned().PadLeft(size) : null,
        };
    }

    public override void ImportParameters(ECParameters parameters)
    {
        // Explicit curves are refused here, while .NET's ECDsa can also import explicit prime and
        // characteristic-2 curves.
        if (!parameters.Curve.IsNamed)
            throw new CryptographicException("Only named curves are supported.");
        DerObjectIdentifier oid = ToOid(parameters.Curve);
        X9ECParameters x9 = ECNamedCurveTable.GetByOid(oid) ?? throw new CryptographicException("The specified curve is not supported.");
        ECDomainParameters domain = new ECDomainParameters(x9);
        ECPrivateKeyParameters privateKey = parameters.D != null ? new ECPrivateKeyParameters("ECDSA", new BigInteger(1, parameters.D), oid) : null;
        BcECPoint q;
        try
        {
            q = parameters.Q.X != null
                ? x9.Curve.ValidatePoint(new BigInteger(1, parameters.Q.X), new BigInteger(1, parameters.Q.Y))
                : privateKey?.Parameters.G.Multiply(privateKey.D).Normalize() ?? throw new CryptographicException("The key has neither a public nor a private part.");
        }
        catch (ArgumentException ex)
        {
            throw new CryptographicException("The public key is not a point on the curve.", ex);
        }
        _curveOid = oid;
        _domain = domain;
        _privateKey = privateKey;
        _publicKey = new ECPublicKeyParameters("ECDSA", q, oid);
        KeySizeValue = x9.Curve.FieldSize;
    }

    protected override void Dispose(bool disposing)
    {
        // With the key cleared, a later call to sign, verify or export silently generates a fresh
        // key here, where .NET's ECDsa throws ObjectDisposedException once disposed.
        _privateKey = null;
        _publicKey = null;
        base.Dispose(disposing);
    }

    private int FieldSize => (_domain.Curve.FieldSize + 7) / 8;

    private void EnsureKey()
    {
        if (_publicKey != null)
            return;
        DerObjectIdentifier oid = ToOid(KeySizeValue == 256 ? ECCurve.NamedCurves.nistP256 : KeySizeValue == 384 ? ECCurve.NamedCurves.nistP384 : ECCurve.NamedCurves.nistP521);
        ECKeyPairGenerator generator = new ECKeyPairGenerator("ECDSA");
        generator.Init(new ECKeyGenerationParameters(oid, Random));
        AsymmetricCipherKeyPair pair = generator.GenerateKeyPair();
        _curveOid = oid;
        _domain = ((ECPrivateKeyParameters)pair.Private).Parameters;
        _privateKey = (ECPrivateKeyParameters)pair.Private;
        _publicKey = (ECPublicKeyParameters)pair.Public;
    }

    internal static DerObjectIdentifier ToOid(ECCurve curve)
    {
        string value = curve.Oid.Value;
        if (string.IsNullOrEmpty(value))
        {
            value = curve.Oid.FriendlyName switch
            {
                "nistP256" or "ECDSA_P256" => "1.2.840.10045.3.1.7",
                "nistP384" or "ECDSA_P384" => "1.3.132.0.34",
                "nistP521" or "ECDSA_P521" => "1.3.132.0.35",
                _ => throw new CryptographicException("The specified curve is not supported."),
            };
        }
        return new DerObjectIdentifier(value);
    }

    internal static ECCurve ToCurve(DerObjectIdentifier oid)
    {
        switch (oid.Id)
        {
            case "1.2.840.10045.3.1.7": return ECCurve.NamedCurves.nistP256;
            case "1.3.132.0.34": return ECCurve.NamedCurves.nistP384;
            case "1.3.132.0.35": return ECCurve.NamedCurves.nistP521;
            default: return ECCurve.CreateFromValue(oid.Id);
        }
    }
}

internal static class ByteArrayPadding
{
    /// <summary>Left-pads a big-endian unsigned number with zeros to the curve's field size.</summary>
    internal static byte[] PadLeft(this byte[] value, int size)
    {
        if (value.Length >= size)
            return value;
        byte[] padded = new byte[size];
        value.CopyTo(padded, size - value.Length);
        return padded;
    }
}
