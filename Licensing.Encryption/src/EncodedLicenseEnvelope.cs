using System;

namespace Licensing.Encryption
{
    /// <summary>
    /// Structured representation of the supported v2 token format:
    /// <c><![CDATA[<prefix>.<payload>.<signature>]]></c> using Base64URL
    /// (URL-safe, no-padding) for the payload and signature segments.
    /// </summary>
    /// <remarks>
    /// Only the literal prefix <c>"v2"</c> is emitted or accepted. Other
    /// envelope prefixes are rejected with "Invalid License Format".
    /// </remarks>
    public readonly struct EncodedLicenseEnvelope : IEquatable<EncodedLicenseEnvelope>
    {
        /// <summary>
        /// Current envelope prefix for encoded, signed licenses.
        /// </summary>
        public const string CurrentVersionPrefix = "v2";

        /// <summary>
        /// The current delimiter that separates the three segments of an encoded license envelope.
        /// </summary>
        public const char Delimiter = '.';

        /// <summary>
        /// Three segments means payload and signature can never contain the delimiter; the
        /// Base64Url alphabet never produces '.'.
        /// </summary>
        private const int SegmentCount = 3;

        /// <summary>
        /// The scheme prefix identifying how to interpret the payload and signature segments.
        /// </summary>
        public string Prefix { get; }

        /// <summary>
        /// The Base64Url-encoded license body (unsigned).
        /// </summary>
        public string Payload { get; }

        /// <summary>
        /// The Base64Url-encoded signature over <c><![CDATA[<prefix>.<payload>]]></c>.
        /// </summary>
        public string Signature { get; }

        /// <summary>
        /// The exact bytes that are signed and verified for this envelope.
        /// </summary>
        public string UnsignedToken => BuildUnsignedToken(this.Prefix, this.Payload);

        /// <summary>
        /// Only rejects blank segments; the prefix value and the Base64Url alphabet are not checked
        /// here but at verification.
        /// </summary>
        public EncodedLicenseEnvelope(string prefix, string payload, string signature)
        {
            if (string.IsNullOrWhiteSpace(prefix))
            {
                throw new ArgumentException("Prefix cannot be null or empty.", nameof(prefix));
            }

            if (string.IsNullOrWhiteSpace(payload))
            {
                throw new ArgumentException("Payload cannot be null or empty.", nameof(payload));
            }

            if (string.IsNullOrWhiteSpace(signature))
            {
                throw new ArgumentException("Signature cannot be null or empty.", nameof(signature));
            }

            this.Prefix = prefix;
            this.Payload = payload;
            this.Signature = signature;
        }

        /// <summary>
        /// Creates a v2-prefixed envelope.
        /// </summary>
        public EncodedLicenseEnvelope(string payload, string signature)
            : this(CurrentVersionPrefix, payload, signature)
        {
        }

        /// <summary>
        /// Gets the exact bytes that are signed and verified for this envelope.
        /// </summary>
        public byte[] GetUnsignedTokenBytes()
        {
            // Must yield the same bytes SignString signs: UTF-8 of "prefix.payload", e.g. prefix
            // "v2" and payload "abc" give the 6 bytes of "v2.abc".
            return System.Text.Encoding.UTF8.GetBytes(this.UnsignedToken);
        }

        /// <summary>
        /// Extracts the scheme prefix (the substring before the first delimiter) from the supplied
        /// token. Returns <see langword="null" /> when the token is empty or has no delimiter.
        /// </summary>
        public static string? TryGetPrefix(string token)
        {
            if (string.IsNullOrWhiteSpace(token))
            {
                return null;
            }

            var index = token.IndexOf(Delimiter);
            // Covers both a missing delimiter (-1) and a leading one (0), so ".x.y" yields null.
            if (index <= 0)
            {
                return null;
            }

            var prefix = token.Substring(0, index);
            // A prefix of only whitespace, e.g. " .x.y", also yields null.
            return string.IsNullOrWhiteSpace(prefix) ? null : prefix;
        }

        /// <summary>
        /// Returns <see langword="true" /> when the token starts with <paramref name="prefix" />
        /// followed by the delimiter.
        /// </summary>
        public static bool HasPrefix(string token, string prefix)
        {
            if (string.IsNullOrWhiteSpace(token) || string.IsNullOrWhiteSpace(prefix))
            {
                return false;
            }

            // Appending the delimiter keeps "v2" from matching "v20.x"; the comparison is ordinal
            // and case-sensitive, unlike the case-insensitive prefix checks in VerifyEnvelope and
            // TryGetVersionFromPrefix.
            return token.StartsWith(prefix + Delimiter, StringComparison.Ordinal);
        }

        /// <summary>
        /// Returns <see langword="true" /> when the token is in a v2-prefixed format.
        /// </summary>
        public static bool HasCurrentVersionPrefix(string token)
        {
            return HasPrefix(token, CurrentVersionPrefix);
        }

        /// <summary>
        /// Tries to parse an encoded token into its prefix, payload and signature segments.
        /// </summary>
        /// <returns>
        /// <see langword="true" /> when parsing succeeded; otherwise <see langword="false" />.
        /// </returns>
        public static bool TryParse(string? envelope, out EncodedLicenseEnvelope result)
        {
            // On failure the result is default, so its string properties are null.
            result = default;

            if (string.IsNullOrWhiteSpace(envelope))
            {
                return false;
            }

            // Split keeps empty entries: "a..b" gives three segments with a blank middle that is
            // rejected below, and "a.b.c.d" gives four.
            var segments = envelope.Split(Delimiter);
            if (segments.Length != SegmentCount)
            {
                return false;
            }

            // Checking for blanks here keeps the constructor's ArgumentException from escaping
            // TryParse.
            if (string.IsNullOrWhiteSpace(segments[0])
                || string.IsNullOrWhiteSpace(segments[1])
                || string.IsNullOrWhiteSpace(segments[2]))
            {
                return false;
            }

            // Any non-blank prefix is accepted; only verification restricts it to "v2".
            result = new EncodedLicenseEnvelope(segments[0], segments[1], segments[2]);
            return true;
        }

        /// <summary>
        /// Parses an encoded token, throwing if the format is invalid.
        /// </summary>
        /// <exception cref="FormatException">Thrown when the input does not match the expected format.</exception>
        public static EncodedLicenseEnvelope Parse(string envelope)
        {
            if (!TryParse(envelope, out var result))
            {
                throw new FormatException("Invalid License Format");
            }

            return result;
        }

        /// <summary>
        /// Builds the encoded token string, ready to be written to a file or sent over the wire.
        /// </summary>
        public static string BuildToken(string prefix, string payload, string signature)
        {
            // No validation; a segment containing the delimiter would produce a token that does
            // not parse back.
            return $"{prefix}{Delimiter}{payload}{Delimiter}{signature}";
        }

        /// <summary>
        /// Builds the exact unsigned token string that is signed and verified for a v2 envelope.
        /// </summary>
        public static string BuildUnsignedToken(string prefix, string payload)
        {
            return $"{prefix}{Delimiter}{payload}";
        }

        public override string ToString()
        {
            return BuildToken(this.Prefix, this.Payload, this.Signature);
        }

        /// <summary>
        /// Ordinal and case-sensitive, so envelopes differing only in prefix case are unequal.
        /// </summary>
        public bool Equals(EncodedLicenseEnvelope other)
        {
            return string.Equals(this.Prefix, other.Prefix, StringComparison.Ordinal)
                   && string.Equals(this.Payload, other.Payload, StringComparison.Ordinal)
                   && string.Equals(this.Signature, other.Signature, StringComparison.Ordinal);
        }

        public override bool Equals(object? obj)
        {
            return obj is EncodedLicenseEnvelope other && this.Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(this.Prefix, this.Payload, this.Signature);
        }

        public static bool operator ==(EncodedLicenseEnvelope left, EncodedLicenseEnvelope right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(EncodedLicenseEnvelope left, EncodedLicenseEnvelope right)
        {
            return !left.Equals(right);
        }
    }
}
