/*
 * Internal Sieve comparator contract: ordering, exact-match and substring tests of a value against
 * a key.
 */
namespace MailClient.Filters.Sieve {
    internal interface ISieveComparator {
        int Compare(string value, string key);

        bool Matches(string value, string key);

        bool Contains(string value, string key);
    }
}
