/*
 * Stored certificate state bits in three groups, with unused bits between them: usage and property
 * bits from 0x1, validation bits from 0x4000, and a visibility bit at 0x40000. The type is
 * serializable, so stored values depend on these numbers.
 */
namespace MailClient.Storage {
    using System;

    [Serializable]
    [Flags]
    public enum CertificateObjectFlags {
        //use for email security
        UseEmailSecurity    = 0x0000000001,
        HasEmail            = 0x0000000002,
        HasPrivateKey       = 0x0000000004,
        UseSignCertificates = 0x0000000008,
        SelfSigned          = 0x0000000010,
        IsCA                = 0x0000000020,

        //validation
        Revocated           = 0x0000004000,
        Trusted             = 0x0000008000,

        //visibility
        Private             = 0x0000040000
    }
}
