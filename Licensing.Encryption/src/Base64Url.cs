/*
 * Wraps the runtime Base64Url codec. Encode produces URL-safe text without padding. DecodeStrict
 * accepts only the 64 URL-safe characters and reports every failure as the same "Invalid License
 * Format" FormatException, so callers see one error for any malformed segment.
 */
using System;
using Base64UrlCodec = System.Buffers.Text.Base64Url;

namespace Licensing.Encryption
{
    internal static class Base64Url
    {
        internal static string Encode(byte[] bytes)
        {
            ArgumentNullException.ThrowIfNull(bytes);

            return Base64UrlCodec.EncodeToString(bytes);
        }

        internal static byte[] DecodeStrict(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new FormatException("Invalid License Format");
            }

            // Only the 64 URL-safe characters pass, so padding '=' and whitespace are rejected
            // here before decoding; for example "AQ==" fails on its first '='.
            for (var index = 0; index < value.Length; index++)
            {
                if (!IsBase64UrlCharacter(value[index]))
                {
                    throw new FormatException("Invalid License Format");
                }
            }

            try
            {
                return Base64UrlCodec.DecodeFromChars(value.AsSpan());
            }
            catch (FormatException)
            {
                throw new FormatException("Invalid License Format");
            }
        }

        private static bool IsBase64UrlCharacter(char character)
        {
            return character is
                (>= 'A' and <= 'Z') or
                (>= 'a' and <= 'z') or
                (>= '0' and <= '9') or
                '-' or
                '_';
        }
    }
}
