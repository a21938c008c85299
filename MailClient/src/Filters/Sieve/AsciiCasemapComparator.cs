using System;
using System.Text;

namespace MailClient.Filters.Sieve
{
    /// <summary>
    /// The "i;ascii-casemap" comparator (RFC 4790), the default of every Sieve test: the letters
    /// a-z are taken as A-Z, all other characters compare as they are.
    /// </summary>
    class AsciiCasemapComparator : ISieveComparator
    {
        public AsciiCasemapComparator(string cultureCode)
        {
            // As the other comparators, only the name "i" (i;ascii-casemap) is accepted.
            if (cultureCode != "i")
                throw new ArgumentException(string.Format(MailClient.Resources.Filters.Sieve.InvalidOrUnsupportedComparator, cultureCode));
        }

        /// <summary>
        /// Maps the ASCII lower-case letters to upper case; non-ASCII letters stay as they are.
        /// </summary>
        private static string CaseMap(string value)
        {
            StringBuilder builder = new StringBuilder(value);
            for (int i = 0; i < builder.Length; i++)
            {
                if (builder[i] >= 'a' && builder[i] <= 'z')
                    builder[i] = (char)(builder[i] - 'a' + 'A');
            }
            return builder.ToString();
        }

        #region ISieveComparator Members

        public int Compare(string x, string y)
        {
            return string.CompareOrdinal(CaseMap(x), CaseMap(y));
        }

        public bool Matches(string value, string key)
        {
            // The key is the pattern, as in OctetComparator.
            return PatternMatcher.Match(CaseMap(key), CaseMap(value), true);
        }

        public bool Contains(string value, string key)
        {
            return CaseMap(value).IndexOf(CaseMap(key), StringComparison.Ordinal) != -1;
        }

        #endregion
    }
}
