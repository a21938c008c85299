/*
 * Reasons a certificate can fail validation: untrusted, revoked, expired, not yet valid, key
 * signing, or invalid.
 */
namespace MailClient.Security {
    public enum ValidationErrorType {
        Untrusted,
        Revocated,
        DateExpired,
        DateNotValidYet,
        KeySigningCredentials,
        InvalidCertificate
    }
}
