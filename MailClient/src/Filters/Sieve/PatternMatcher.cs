/*
 * Matches a string against a pattern where '*' stands for any run of characters and '?' for
 * exactly one. Case is ignored by lowercasing both unless asked otherwise; a pattern without
 * wildcards is plain equality, and otherwise a literal prefix is checked first, then a greedy scan
 * that backtracks to the last '*'.
 */
using System;

namespace MailClient.Filters.Sieve
{
    internal static class PatternMatcher
    {
        private static readonly char[] Wildcards = new char[] { '*', '?' };

        public static bool Match(string pattern, string s)
        {
            return Match(pattern, s, false);
        }
        public static bool Match(string pattern, string s, bool caseSensitive)
        {
            if (!caseSensitive)
            {
                pattern = pattern.ToLower();
                s = s.ToLower();
            }

            if (pattern.IndexOfAny(Wildcards) == -1)
                return s == pattern;

            int pos = 0;
            int patternPos = 0;

            for (; pos < s.Length && patternPos < pattern.Length && pattern[patternPos] != '*'; pos++, patternPos++)
            {
                if (pattern[patternPos] != s[pos] &&
                    pattern[patternPos] != '?')
                    return false;
            }

            // No '*' was reached, so the lengths must agree: "a?c" against "abcd" stops at 3 of 4
            // characters and fails.
            if (patternPos == pattern.Length)
                return s.Length == pattern.Length;

            int backupPos = 0;
            int backupPatternPos = 0;

            while (pos < s.Length)
            {
                if (patternPos < pattern.Length && pattern[patternPos] == '*')
                {
                    if (++patternPos >= pattern.Length)
                        return true;
                    // Remember where to resume after the star; on a mismatch the star absorbs one
                    // more character. For "a*c" and "abc", 'c' fails on 'b', then is retried at
                    // 'c' and matches.
                    backupPatternPos = patternPos;
                    backupPos = pos + 1;
                }
                else
                {
                    if (patternPos < pattern.Length && (pattern[patternPos] == s[pos] || pattern[patternPos] == '?'))
                    {
                        patternPos++;
                        pos++;
                    }
                    else
                    {
                        patternPos = backupPatternPos;
                        pos = backupPos++;
                    }
                }
            }
            // Trailing stars match nothing, so "ab*" matches "ab".
            while (patternPos < pattern.Length && pattern[patternPos] == '*')
                patternPos++;

            return patternPos >= pattern.Length;
        }
    }
}
