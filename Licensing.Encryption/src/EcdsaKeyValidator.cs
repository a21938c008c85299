/*
 * Accepts an ECDsa key only when it is 256 bits and its exported public curve OID equals NIST
 * P-256's, returning false for null, other sizes, or a CryptographicException during export.
 */
using System;
using System.Security.Cryptography;

namespace Licensing.Encryption
{
    internal static class EcdsaKeyValidator
    {
        internal static bool IsNistP256(ECDsa? algorithm)
        {
            if (algorithm == null || algorithm.KeySize != 256)
            {
                return false;
            }

            try
            {
                var curve = algorithm.ExportParameters(false).Curve;
                return string.Equals(
                    curve.Oid.Value,
                    ECCurve.NamedCurves.nistP256.Oid.Value,
                    StringComparison.Ordinal);
            }
            catch (CryptographicException)
            {
                return false;
            }
        }
    }
}
