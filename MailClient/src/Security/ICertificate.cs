namespace MailClient.Security {
    using MailClient.Storage;
    using MailClient.Storage.Application.Certificate;
    using MailClient.Storage.Data;
    using System.Collections.Generic;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// A stored certificate with its security flags and email pairings.
    /// </summary>
    public interface ICertificate {
        string SerialNumber { get; }
        string Thumbprint { get; }
        /// <summary>
        /// Holds the same state as IsRevocated, IsTrusted, HasPrivateKey and the other flag-backed
        /// properties.
        /// </summary>
        CertificateObjectFlags Flags { get; set; }
        string FriendlyName { get; }
        string FriendlyIdentification { get; }
        string Subject { get; }
        CertificateItem.EntityValues SubjectValues { get; }
        string Issuer { get; }
        CertificateItem.EntityValues IssuerValues { get; }
        System.DateTime NotBefore { get; }
        System.DateTime NotAfter { get; }
        X509Certificate2 Certificate { get; }
        CertificateEmailPairCollection EmailPairs { get; }
        ICollection<string> SubjectEmails { get; }
        byte[] RawData { get; }
        ICertificateRepositoryItem DataObject { get; set; }

        /// <summary>
        /// With silent set, checks without prompting the user.
        /// </summary>
        ValidationError Validate(bool silent);
        /// <summary>
        /// Checks that parentCertificate signed this certificate.
        /// </summary>
        bool ValidateSignature(ICertificate parentCertificate);
        bool ValidateExpiration();

        bool IsRevocated { get; set; }
        bool IsTrusted { get; set; }

        /// <summary>
        /// Adds the other certificate's email pairs to this one.
        /// </summary>
        void MergeEmailPairs(ICertificate certificate);
        void MergeEmailPairs(ICollection<ICertificateEmailPair> emailCollection);
        void MergeFlags(ICertificate certificate);
        /// <summary>
        /// Compares certificate identity, not object reference.
        /// </summary>
        bool IsSameCertificate(ICertificate cert);

        /// <summary>
        /// Prop. is the certificate self-signed
        /// </summary>
        /// <returns>True if self-signed otherwise false</returns>
        bool IsSelfSigned { get; }

        /// <summary>
        /// Prop. is the certificate also certification authority
        /// </summary>
        /// <returns>True if is a certification authority otherwise false</returns>
        bool IsCertificationAuthority { get; }

        /// <summary>
        /// Prop. bloc to access information if certificate has private key
        /// </summary>
        bool HasPrivateKey { get;}

        /// <summary>
        /// Gets the value indicating whether certificate includes any email address (stored in subject)
        /// </summary>
        bool HasSubjectEmail { get; }
        /// <summary>
        /// Prop. to let the certificate determine, if the certificate is good to sign something
        /// </summary>
        /// <returns>True if can be used for signing otherwise false</returns>
        bool UseSignCertificates();
    }
}
