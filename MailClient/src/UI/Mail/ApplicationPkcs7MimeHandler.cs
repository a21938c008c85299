/*
 * Reads the whole part into memory, chooses verification or decryption from the smime-type
 * parameter, and wraps the recovered bytes in a new MimePart. Both paths fill the SMimeInfo as
 * they go, so the caller learns what was found even when unwrapping fails. A
 * CryptographicException from decoding or decrypting ends in the empty part instead of
 * propagating.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using MailClient.Mail;
using MailClient.Security;

namespace MailClient.UI.Mail
{
    /// <summary>
    /// Unwraps an application/pkcs7-mime part: enveloped data is decrypted with the user's own
    /// certificates, signed data is checked. The part inside is returned; when it cannot be got
    /// at, an empty part.
    /// </summary>
    public class ApplicationPkcs7MimeHandler : ISMimeHandler
    {
        public IMimePart GetDisplayInformation(IMimePart part, SMimeInfo smimeInfo)
        {
            byte[] data;
            // The part's stream is copied out and disposed before any CMS work, because Decode
            // takes a byte array.
            using (Stream stream = part.ContentStream)
            using (MemoryStream buffer = new MemoryStream())
            {
                stream.CopyTo(buffer);
                data = buffer.ToArray();
            }

            string smimeType = part.ContentType.Parameters["smime-type"];
            try
            {
                // The comparison ignores case, so "Signed-Data" also verifies; any other value
                // takes the decrypt path.
                byte[] content = String.Equals(smimeType, "signed-data", StringComparison.OrdinalIgnoreCase)
                    ? this.verify(data, smimeInfo)
                    : this.decrypt(data, smimeInfo);
                // Null comes only from decrypt, when no usable certificate was found.
                if (content != null)
                {
                    return new MimePart(new MemoryStream(content));
                }
            }
            catch (CryptographicException)
            {
            }
            return new MimePart((Stream)null);
        }

        private byte[] verify(byte[] data, SMimeInfo smimeInfo)
        {
            SignedCms cms = new SignedCms();
            cms.Decode(data);
            // The signature is recorded before the check, so SMimeInfo holds it even when the
            // check fails.
            smimeInfo.SetSignature(cms);

            bool verified = false;
            try
            {
                // Passing true checks the signature alone, without validating certificate chains.
                // A failure only leaves verified false, so the signed content is still returned
                // for display.
                cms.CheckSignature(true);
                verified = true;
            }
            catch (CryptographicException)
            {
            }
            smimeInfo.SignatureCertificatesValidate(verified);
            return cms.ContentInfo.Content;
        }

        /// <summary>
        /// Decrypts with whichever personal certificate the message was encrypted for. Null when
        /// none of them fits.
        /// </summary>
        private byte[] decrypt(byte[] data, SMimeInfo smimeInfo)
        {
            EnvelopedCms cms = new EnvelopedCms();
            cms.Decode(data);
            smimeInfo.SetEncryption(cms);

            X509Certificate2Collection recipients = new X509Certificate2Collection();
            foreach (RecipientInfo recipient in cms.RecipientInfos)
            {
                // Recipients identified another way, such as by subject key identifier, are
                // skipped. A message encrypted only for those yields null.
                if (recipient.RecipientIdentifier.Type != SubjectIdentifierType.IssuerAndSerialNumber)
                {
                    continue;
                }
                X509IssuerSerial issuerSerial = (X509IssuerSerial)recipient.RecipientIdentifier.Value;
                smimeInfo.SetEncryptionIssuer(issuerSerial);
                ICertificate certificate = SecurityManager.Instance.FindCertificateByIssuerSerial(issuerSerial);
                // The issuer and serial number are recorded above even when no certificate
                // matches. Only a found certificate with a private key is offered for decryption.
                if (certificate != null && certificate.Certificate.HasPrivateKey)
                {
                    recipients.Add(certificate.Certificate);
                }
            }
            if (recipients.Count == 0)
            {
                return null;
            }

            // If Decrypt throws, the success calls below are skipped and the outer catch returns
            // the empty part.
            cms.Decrypt(recipients);
            smimeInfo.SetEncryptionCertificates(recipients);
            smimeInfo.SetEncryptionSuccess();
            return cms.ContentInfo.Content;
        }
    }
}
