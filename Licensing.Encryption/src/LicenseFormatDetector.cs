using System;

namespace Licensing.Encryption
{
    /// <summary>
    /// Detects the license formats supported by this library.
    /// </summary>
    public static class LicenseFormatDetector
    {
        /// <summary>
        /// Returns true if the integer format version is supported by this library.
        /// </summary>
        public static bool IsSupported(int formatVersion) => IsSupported((LicenseFormatVersion)formatVersion);

        /// <summary>
        /// Returns true if the format version is supported by this library.
        /// </summary>
        public static bool IsSupported(LicenseFormatVersion formatVersion)
        {
            // Must list every supported enum member; an int cast to an undefined value falls
            // through to false.
            return formatVersion
                is LicenseFormatVersion.Legacy
                or LicenseFormatVersion.EcdsaSigned
                or LicenseFormatVersion.Encrypted;
        }

        /// <summary>
        /// Tries to parse an integer format version and returns true when supported.
        /// </summary>
        public static bool TryParse(int formatVersionInt, out LicenseFormatVersion version)
        {
            if (IsSupported(formatVersionInt))
            {
                version = (LicenseFormatVersion)formatVersionInt;
                return true;
            }

            // The default is Legacy (0), so the out value alone does not show failure; check the
            // return value.
            version = default;
            return false;
        }

        /// <summary>
        /// Tries to parse a string format version and returns true when supported.
        /// Accepts either the numeric enum value (for example "1") or the symbolic name
        /// (for example "Legacy").
        /// </summary>
        public static bool TryParse(string formatVersionString, out LicenseFormatVersion version)
        {
            version = default;

            if (string.IsNullOrWhiteSpace(formatVersionString))
            {
                return false;
            }

            // Numeric strings are tried first, so "2" maps to EcdsaSigned.
            if (int.TryParse(formatVersionString, out var formatVersionInt) && IsSupported(formatVersionInt))
            {
                version = (LicenseFormatVersion)formatVersionInt;
                return true;
            }

            // Enum.TryParse also accepts comma-separated names combined by bitwise OR, so the
            // result still has to pass IsSupported.
            if (Enum.TryParse(formatVersionString, ignoreCase: true, out LicenseFormatVersion parsed) && IsSupported(parsed))
            {
                version = parsed;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Parses a string format version and throws when unsupported.
        /// </summary>
        public static LicenseFormatVersion Parse(string formatVersionString)
        {
            if (!TryParse(formatVersionString, out var version))
            {
                throw new FormatException("Invalid or unsupported license format version: '" + formatVersionString + "'.");
            }
            return version;
        }

        /// <summary>
        /// Returns the current envelope prefix for an encoded, signed license format version,
        /// or <see langword="null" /> for the unencoded legacy format.
        /// </summary>
        public static string? GetPrefix(LicenseFormatVersion version)
        {
            // Only EcdsaSigned has an envelope prefix; Legacy and Encrypted return null.
            return version switch
            {
                LicenseFormatVersion.EcdsaSigned => EncodedLicenseEnvelope.CurrentVersionPrefix,
                _ => null
            };
        }

        /// <summary>
        /// Maps a recognized encoded-license prefix to its scheme. Returns
        /// <see langword="false" /> for an unknown prefix so detection can reject a
        /// structurally valid token that no supported verifier recognizes.
        /// </summary>
        public static bool TryGetVersionFromPrefix(string? prefix, out LicenseFormatVersion version)
        {
            // Failure leaves Legacy, the same value as the enum default.
            version = LicenseFormatVersion.Legacy;

            if (string.IsNullOrWhiteSpace(prefix))
            {
                return false;
            }

            // Case-insensitive, matching VerifyEnvelope but not HasCurrentVersionPrefix.
            if (string.Equals(prefix, EncodedLicenseEnvelope.CurrentVersionPrefix, StringComparison.OrdinalIgnoreCase))
            {
                version = LicenseFormatVersion.EcdsaSigned;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Attempts to detect the format version for a raw token.
        /// </summary>
        public static bool TryDetect(string? rawLicenseToken, out LicenseFormatVersion version)
        {
            version = LicenseFormatVersion.Legacy;
            if (string.IsNullOrWhiteSpace(rawLicenseToken))
            {
                return false;
            }

            // Detect via the prefix before the first delimiter. A recognized encoded prefix maps
            // to its scheme; a structurally valid but unrecognized prefix (for example "v1",
            // "v3", or an arbitrary label) is rejected rather than being coerced into the legacy
            // encrypted scheme.
            var prefix = EncodedLicenseEnvelope.TryGetPrefix(rawLicenseToken);
            // A leading delimiter gives a null prefix, so ".abc" falls through to the delimiter
            // check and fails.
            if (!string.IsNullOrEmpty(prefix))
            {
                return TryGetVersionFromPrefix(prefix, out version);
            }

            // No prefix present: a token containing a delimiter is malformed and is not
            // accepted as an encrypted license. Otherwise detect the legacy encrypted format
            // by a base64 (or chunked-base64) payload.
            if (rawLicenseToken.IndexOf(EncodedLicenseEnvelope.Delimiter) >= 0)
            {
                return false;
            }

            // Success here or above yields only Encrypted or EcdsaSigned; TryDetect never reports
            // Legacy as detected.
            if (IsBase64OrChunkedBase64(rawLicenseToken))
            {
                version = LicenseFormatVersion.Encrypted;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the detected format version or <c>null</c> when detection fails.
        /// </summary>
        public static LicenseFormatVersion? Detect(string? rawLicenseToken)
        {
            return TryDetect(rawLicenseToken, out var version) ? version : null;
        }

		private static bool IsBase64OrChunkedBase64(string value)
		{
			if (string.IsNullOrWhiteSpace(value))
			{
				return false;
			}

			var trimmed = value.Trim();
			// Length after trimming must be a multiple of 4, e.g. 8 characters pass and 10 fail.
			if (trimmed.Length % 4 != 0)
			{
				return false;
			}

			foreach (var ch in trimmed)
			{
				// Standard base64 alphabet; any whitespace left inside the trimmed value is
				// rejected.
				if ((ch >= 'A' && ch <= 'Z') ||
				    (ch >= 'a' && ch <= 'z') ||
				    (ch >= '0' && ch <= '9') ||
				    ch == '+' ||
				    ch == '/' ||
				    ch == '=')
				{
					continue;
				}

				return false;
			}

			return true;
		}
    }
}
