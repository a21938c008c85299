/*
 * Implements a Sieve comparator accepted only under the code "i". Ordering is ordinal, wildcard
 * matching goes to PatternMatcher, and substring search uses invariant-culture IndexOf.
 */
using System;

namespace MailClient.Filters.Sieve
{
    /// <summary>
    /// Provides the octet (usually used also for ASCII) comparison. Ignoring any culture setting
    /// </summary>
    class OctetComparator : ISieveComparator
    {
        #region ISieveComparator Members

        public OctetComparator(string cultureCode)
        {
            // Any other code is rejected with an ArgumentException whose message includes the
            // rejected code.
            if (cultureCode != "i")
                throw new ArgumentException(string.Format(MailClient.Resources.Filters.Sieve.InvalidOrUnsupportedComparator, cultureCode));
        }

        public int Compare(string x, string y)
        {
            // Ordinal compares UTF-16 code units, so "B" (0x42) sorts before "a" (0x61).
            return string.Compare(x, y, StringComparison.Ordinal);
        }

        public bool Matches(string value, string key)
        {
            return PatternMatcher.Match(key, value, true);
        }

        public bool Contains(string value, string key)
        {
            return value.IndexOf(key, StringComparison.InvariantCulture) != -1;
        }

        #endregion

    }
}
