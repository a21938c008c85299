/*
 * Named security profile that chooses encryption and signature algorithms, certificates and key
 * length. It also holds signing and encryption settings and a stored data object.
 */
namespace MailClient.Security
{
    using MailClient.Storage.Data;
    using System.Security.Cryptography;

    public interface ISecurityProfile
    {
        string Name { get; set; }
        string DisplayName { get; }
        /// <summary>
        /// This Oid is a ulong number, unlike the Oid objects used for the algorithms below.
        /// </summary>
        ulong Oid { get; }
        Oid EncryptionAlgorithm { get; set; }
        ICertificate EncryptionCertificate { get; set; }
        int EncryptionAlgorithmKeyLength { get; set; }
        Oid SignatureAlgorithm { get; set; }
        ICertificate SignatureCertificate { get; set; }
        bool DefaultProfile { get; }
        /// <summary>
        /// Each settings property has a method of its own beside it, such as SignMessageSettings
        /// and SignMessage, so callers must choose which one to read.
        /// </summary>
        bool SignMessageSettings { get; set; }
        bool SignMessage();
        bool EncryptMessageSettings { get; set; }
        bool EncryptMessage();
        bool SendCertificatesWithSignedMessage { get; set; }
        bool SignNewMessage { get; }
        ISecurityProfileRepositoryItem DataObject { get; set; }
    }
}
