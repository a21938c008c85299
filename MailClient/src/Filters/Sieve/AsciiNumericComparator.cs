using System;


namespace MailClient.Filters.Sieve
{
    class AsciiNumericComparator : ISieveComparator
    {
        public AsciiNumericComparator(string cultureCode)
        {
            // Only the comparator name "i" (i;ascii-numeric) is accepted; any other name is
            // rejected at construction.
            if (cultureCode != "i")
                throw new ArgumentException(string.Format(MailClient.Resources.Filters.Sieve.InvalidOrUnsupportedComparator, cultureCode));
        }

        /// <summary>
        /// Converts string to an unsigned integer; e.g. 123abc to 123
        /// </summary>
        private uint StringToNumber(string x)
        {
            uint ix = 0;
            char c;

            // Reads only the leading digits. With no leading digit the result is 0, and very long
            // digit runs wrap around modulo 2^32 because of the uint arithmetic.
            foreach (char ch in x)
            {
                c = ch;
                // char.IsDigit also accepts non-ASCII Unicode digits, and c - '0' then gives a
                // value that is not 0–9 for them.
                if (!char.IsDigit(c))
                    break;

                ix *= 10;
                ix += (uint)(c - '0');
            }

            return ix;
        }

        #region ISieveComparator Members

        /// <summary>
        /// <b>Compares the relative numeric weight of a key against a specified value.</b><br/>
        /// Handles strings as numeric values and not byte-by-byte as per "i;ascii-casemap".<br/>
        /// If both can be converted to 'Uint32' then these 'UInt32' are compared to get a result.<br/>
        /// Any sub-string part of the string value of a key that cannot be converted to 'Uint32' (e.g "01foo")
        /// contributes to 
        /// the 'Uint32' representation of the key value by its numeric part (e.g "01").<br/>
        /// The value of a key with no numeric part is considered to be <b>'0'</b>.
        /// </summary>
        public int Compare(string x, string y)
        {
            uint xx = StringToNumber(x);
            uint yy = StringToNumber(y);

            // Equal numbers compare equal even when the strings differ, so "01foo" and "1" give 0.
            if (xx != yy)
            {
                if (xx <= yy)
                    return -1;
                else
                    return +1;
            }
            return 0;
        }

        public bool Matches(string value, string key)
        {
            // This comparator supports ordering only; pattern matching and substring tests are
            // rejected.
            throw new SieveException(MailClient.Resources.Filters.Sieve.InvalidUseOfComparator);
        }

        public bool Contains(string value, string key)
        {
            throw new SieveException(MailClient.Resources.Filters.Sieve.InvalidUseOfComparator2);
        }

        #endregion
    }
}
