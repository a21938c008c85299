/*
 * Picks the part to display from a multipart signed message and checks its detached S/MIME
 * signature. The first subpart is the content and the second, if present, is the signature. The
 * content's headers plus encoded body form the signed bytes, and the decode and check results are
 * passed to smimeInfo before the content part is returned.
 */
using System;
using System.IO;

using MailClient.Mail;
using MailClient.Utils;

using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace MailClient.UI.Mail
{
	public class MultipartSignedHandler : ISMimeHandler
	{
		public IMimePart GetDisplayInformation(IMimePart part, SMimeInfo smimeInfo)
		{
			IMimePart signature = null;
			IMimePart content = null;

			// With no subparts, the part itself is returned and smimeInfo is not touched.
			if (part.Subparts.Count < 1) {
				return part;
			}

			content = part.Subparts[0];
			if (part.Subparts.Count >= 2) {
				signature = part.Subparts[1];
			}

            // Reset before decoding, since SetSignature(cms) is reached only after Decode
            // succeeds.
            smimeInfo.SetSignature(null);

			if (content != null) {
				if (signature != null) {
					MemoryStream signedData = new MemoryStream();
					Utils.Utils.CopyStream(signature.ContentStream, signedData);

                    // content data + headers in a single buffer

                    MemoryStream contentData = new MemoryStream();                    

                    Utils.Utils.CopyStream(content.HeaderStream, contentData);                    
                    Utils.Utils.CopyStream(content.EncodedStream, contentData);                    

					bool verified = false;

					try	{
                        // Detached mode (true): the signed bytes come from contentData, not from
                        // the signature blob.
                        SignedCms cms = new SignedCms(new ContentInfo(contentData.ToArray()), true);
						
						cms.Decode(signedData.ToArray());
                        smimeInfo.SetSignature(cms);
                        // Passing true checks only the signature, skipping certificate chain
                        // validation.
                        cms.CheckSignature(true); // if not valid, will throw CryptographicException
						verified = true;
					} catch (CryptographicException) {
					}

                    // Reached on both success and failure, because the catch swallows
                    // CryptographicException.
                    smimeInfo.SignatureCertificatesValidate(verified);
				}

				return content;
			} else {
				return new MimePart((System.IO.Stream)null);
			}
		}
	}
}
