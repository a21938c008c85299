/*
 * Format identifiers; the numbers double as the integer forms LicenseFormatDetector parses.
 */
namespace Licensing.Encryption
{
    public enum LicenseFormatVersion
    {
		Legacy = 0,
		Encrypted = 1,
        EcdsaSigned = 2
    }
}
