using System;

namespace MailClient.Filters.UserRules
{
    /// <summary>
    /// Variants of the Sieve code that UIRule.ToSieve writes for the servers that keep rules as
    /// Sieve scripts. NoSpam: code for a filter without a spam test of its own, as the local
    /// rules are.
    /// </summary>
    [Flags]
    public enum SieveConversionOptions
    {
        None = 0,
        NoSpam = 1
    }
}
