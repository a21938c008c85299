/*
 * Priority of a certificate-to-email pairing, ordered from None at 0 up to UserSelected at 6.
 */
namespace MailClient.Security {
    using System;

    [Serializable()]
    public enum CertificateEmailPairPriorities:int {
        None,
        Minimal,
        Used,
        UsedMatchesSender,
        Preffered,
        PrefferedMatchesSender,
        UserSelected
    }
}
