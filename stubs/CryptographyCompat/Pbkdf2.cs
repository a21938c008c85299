// Replacement for .NET's static Rfc2898DeriveBytes.Pbkdf2 (PBKDF2, RFC 8018), which .NET Framework 4.8
// and Mono 6.8 lack: a static extension handed to BouncyCastle's Pkcs5S2ParametersGenerator.
using System;
using System.Text;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;

namespace System.Security.Cryptography;

public static class Rfc2898DeriveBytesExtensions
{
    private static readonly UTF8Encoding StrictUtf8 = new UTF8Encoding(false, true);

    extension(Rfc2898DeriveBytes)
    {
        public static byte[] Pbkdf2(ReadOnlySpan<char> password, ReadOnlySpan<byte> salt, int iterations, HashAlgorithmName hashAlgorithm, int outputLength)
        {
            byte[] passwordBytes = StrictUtf8.GetBytes(password.ToArray());
            try
            {
                return Pbkdf2(passwordBytes, salt, iterations, hashAlgorithm, outputLength);
            }
            finally
            {
                Array.Clear(passwordBytes, 0, passwordBytes.Length);
            }
        }

        public static byte[] Pbkdf2(ReadOnlySpan<byte> password, ReadOnlySpan<byte> salt, int iterations, HashAlgorithmName hashAlgorithm, int outputLength)
        {
            if (iterations <= 0)
                throw new ArgumentOutOfRangeException(nameof(iterations));
            if (outputLength <= 0)
                throw new ArgumentOutOfRangeException(nameof(outputLength));
            byte[] passwordBytes = password.ToArray();
            Pkcs5S2ParametersGenerator generator = new Pkcs5S2ParametersGenerator(BouncyCastleDigests.Create(hashAlgorithm));
            generator.Init(passwordBytes, salt.ToArray(), iterations);
            Array.Clear(passwordBytes, 0, passwordBytes.Length);
            return ((KeyParameter)generator.GenerateDerivedMacParameters(outputLength * 8)).GetKey();
        }
    }
}
