/*
 * An email address with a priority and an update time; DiffersOnlyByUpdate compares this pair with
 * another.
 */
namespace MailClient.Security {
    using System;

    public interface ICertificateEmailPair {
        string Email { get; }
        DateTime Updated { get; set; }
        CertificateEmailPairPriorities Priority { get; set; }
        bool DiffersOnlyByUpdate(ICertificateEmailPair pair);
    }
}
