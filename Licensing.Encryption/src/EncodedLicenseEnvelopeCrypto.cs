/*
 * Signs and verifies V2 envelopes with ECDSA. SignString turns text into prefix.payload.signature.
 * VerifyString parses a token and hands it to VerifyEnvelope, which checks the prefix, signature
 * length and signature before decoding the payload.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Licensing.Encryption
{
    internal static class EncodedLicenseEnvelopeCrypto
    {
        /// <summary>
        /// UTF-8 without a BOM that throws on invalid bytes or unpaired surrogates instead of
        /// substituting.
        /// </summary>
        private static readonly UTF8Encoding StrictUtf8 = new(false, true);

        internal static string SignString(string inputString, ECDsa signingAlgorithm, string prefix = EncodedLicenseEnvelope.CurrentVersionPrefix)
        {
            ArgumentNullException.ThrowIfNull(inputString);
            ArgumentNullException.ThrowIfNull(signingAlgorithm);

            var payload = Base64Url.Encode(StrictUtf8.GetBytes(inputString));
            var unsignedToken = EncodedLicenseEnvelope.BuildUnsignedToken(prefix, payload);
            // The signature covers the UTF-8 bytes of "prefix.payload", exactly what
            // EncodedLicenseEnvelope.GetUnsignedTokenBytes rebuilds, in fixed r||s form with
            // SHA-256.
            var signature = signingAlgorithm.SignData(
                Encoding.UTF8.GetBytes(unsignedToken),
                HashAlgorithmName.SHA256,
                DSASignatureFormat.IeeeP1363FixedFieldConcatenation);

            return EncodedLicenseEnvelope.BuildToken(prefix, payload, Base64Url.Encode(signature));
        }

        internal static bool VerifyString(string inputString, ECDsa verificationAlgorithm, out string decryptedText)
        {
            ArgumentNullException.ThrowIfNull(verificationAlgorithm);

            var envelope = EncodedLicenseEnvelope.Parse(inputString);

            return VerifyEnvelope(in envelope, verificationAlgorithm, out decryptedText);
        }

        internal static bool VerifyEnvelope(
            in EncodedLicenseEnvelope envelope,
            ECDsa verificationAlgorithm,
            out string decryptedText)
        {
            ArgumentNullException.ThrowIfNull(verificationAlgorithm);

            // The prefix match ignores case, so "V2" passes, but the verified bytes still contain
            // the prefix as written.
            if (!string.Equals(envelope.Prefix, EncodedLicenseEnvelope.CurrentVersionPrefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new FormatException("Invalid License Format");
            }

            var signature = Base64Url.DecodeStrict(envelope.Signature);
            // A P-256 IEEE P1363 signature is 32 bytes of r plus 32 of s; any other length is
            // rejected before verifying.
            if (signature.Length != 64)
            {
                throw new FormatException("Invalid License Format");
            }

            var verified = verificationAlgorithm.VerifyData(
                envelope.GetUnsignedTokenBytes(),
                signature,
                HashAlgorithmName.SHA256,
                DSASignatureFormat.IeeeP1363FixedFieldConcatenation);

            if (!verified)
            {
                decryptedText = string.Empty;
                return false;
            }

            // The payload is decoded only after the signature verifies; bad UTF-8 becomes the
            // shared format error.
            try
            {
                decryptedText = StrictUtf8.GetString(Base64Url.DecodeStrict(envelope.Payload));
                return true;
            }
            catch (DecoderFallbackException ex)
            {
                throw new FormatException("Invalid License Format", ex);
            }
        }
    }
}
