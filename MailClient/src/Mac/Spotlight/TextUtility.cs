/*
 * Splits text into words for Spotlight, either through a NaturalLanguage word tokenizer or through
 * a regex-based case-insensitive word count from which the most frequent words are picked.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Foundation;
using NaturalLanguage;

namespace MailClient.Mac.Spotlight
{
	public static class TextUtility
    {
        /// <summary>
        /// Creates and disposes a word tokenizer per call; the language hint is optional.
        /// </summary>
        public static List<string> TokenizeWords(string text, NLLanguage? language = null)
        {
            using (var tokenizer = new NLTokenizer(NLTokenUnit.Word))
            {
                if (language is not null)
                {
                    tokenizer.SetLanguage(language.Value);
                }

                return TokenizeWords(text, tokenizer);
            }
        }

        public static List<string> TokenizeWords(string text, NLTokenizer tokenizer)
        {
            var tokens = new List<string>();

            tokenizer.String = text;
            // NSRange counts UTF-16 units like string Length and Substring, so token ranges index
            // the string directly.
            var range = new NSRange(0, text.Length);

            tokenizer.EnumerateTokens(range, (NSRange tokenRange, NLTokenizerAttributes tokenAttributes, out bool stop) =>
            {
                var token = text.Substring((int)tokenRange.Location, (int)tokenRange.Length);
                tokens.Add(token);
                // Enumeration never stops early, so every token is collected.
                stop = false;
            });

            return tokens;
        }

        public static Dictionary<string, int> GetWordFrequency(string text)
        {
            // Words are lowercased before counting, so "Mail" and "mail" share one entry.
            var freq = new Dictionary<string, int>(System.StringComparer.InvariantCultureIgnoreCase);

            // \w+ matches runs of letters, digits and underscores.
            foreach (Match m in Regex.Matches(text, @"\w+"))
            {
                var word = m.Value.ToLowerInvariant();

                if (freq.ContainsKey(word))
                    freq[word]++;
                else
                    freq[word] = 1;
            }

            return freq;
        }

        public static List<string> GetTopWords(string text, int topN = 5)
        {
            var freq = GetWordFrequency(text);
            var topWords = new List<string>();

            // OrderByDescending is stable, so equal counts keep dictionary order; topN at or below
            // zero gives an empty list.
            foreach (var pair in SortByFrequency(freq).Take(topN))
                topWords.Add(pair.Key);

            return topWords;
        }

        private static IEnumerable<KeyValuePair<string, int>> SortByFrequency(Dictionary<string, int> freq)
        {
            foreach (var pair in freq.OrderByDescending(x => x.Value))
                yield return pair;
        }
    }
}
