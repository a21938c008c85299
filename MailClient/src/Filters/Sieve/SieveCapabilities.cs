/*
 * Flags for Sieve extensions. Each is a distinct bit, so a set of supported capabilities combines
 * with bitwise OR and is tested with bitwise AND.
 */
namespace MailClient.Filters.Sieve {
    using System;

    [Flags]
    public enum SieveCapabilities {
        FileInto                = 0x0001,
        ComparatorAsciiNumeric  = 0x0002,
        Relational              = 0x0004,
        Copy                    = 0x0008,
        Body                    = 0x0010,
        Mime                    = 0x0020,
        Environment             = 0x0040,
        IHave                   = 0x0080,
        MatchList               = 0x0100,
        Imap4Flags              = 0x0200
    }
}
