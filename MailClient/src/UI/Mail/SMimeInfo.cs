using System;
using System.Collections.Generic;
using MailClient.Mail;
using S = System.Security.Cryptography;
using M = MailClient.Security;
using System.Text;
using System.Security.Cryptography.Xml;
using MailClient.Storage.Application.Certificate;

namespace MailClient.UI.Mail
{
	/// <summary>
	/// Provides information about SMIME operations that happened within the email.
	/// </summary>
	public class SMimeInfo
	{
		#region Fields

		/// <summary>
		/// The parent envelope
		/// </summary>
		private IMailEnvelope mailEnvelope;
		/// <summary>
		/// Algorithm used to encrypt the message.
		/// </summary>
		private System.Security.Cryptography.Pkcs.AlgorithmIdentifier encryptionAlgorithm;

		/// <summary>
		/// Gets the issuer of encyption. The issue should match the decryption certificate.
		/// </summary>
		/// <value>
		/// The encryption issuer.
		/// </value>
		private S.Xml.X509IssuerSerial encryptionIssuer;

		/// <summary>
		/// True if the email was successfully decrypted.
		/// </summary>
		private bool encryptionDecoded;
		/// <summary>
		/// Certificates for encryption.
		/// </summary>
		private List<M.ICertificate> encryptionCertificates;



		/// <summary>
		/// The sign singned CMS
		/// </summary>
		private List<SignerValidationInfo> signerValidationInfos;

		/// <summary>
		/// The certificate with its email equal to sender's email in singning.
		/// </summary>
		private M.ICertificate signEmailMatchingCertificate;


		/// <summary>
		/// The signed CMS
		/// </summary>
		private System.Security.Cryptography.Pkcs.SignedCms signedCms;

		/// <summary>
		/// True if the validation of mail content with signature finished successful.
		/// </summary>
		private bool signValidated;


		/// <summary>
		/// True if there is any validation error.
		/// </summary>
		private bool hasValidationError;



		private bool isSigned;


		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="SMimeInfo"/> class.
		/// </summary>
		public SMimeInfo(IMailEnvelope mailEnvelope)
		{
			// Lists start empty rather than null, so counts, loops and the read-only view work
			// before any Set call.
			this.encryptionCertificates = new List<M.ICertificate>();
			this.signerValidationInfos = new System.Collections.Generic.List<SignerValidationInfo>();
			this.mailEnvelope = mailEnvelope;
		}
		/// <summary>
		/// Sets the encrypted message
		/// </summary>
		/// <param name="envelopedCms">The enveloped CMS.</param>
		public void SetEncryption(System.Security.Cryptography.Pkcs.EnvelopedCms envelopedCms)
		{
			// Only the algorithm is kept; IsEncrypted depends on it being non-null, so any call
			// here marks the message encrypted.
			this.encryptionAlgorithm = envelopedCms.ContentEncryptionAlgorithm;
		}



		/// <summary>
		/// Sets the encryption issuer from Decrpyt extension.
		/// </summary>
		public void SetEncryptionIssuer(S.Xml.X509IssuerSerial issuer)
		{
			this.encryptionIssuer = issuer;
		}



		/// <summary>
		/// Sets the encryption certificates.
		/// </summary>
		public void SetEncryptionCertificates(S.X509Certificates.X509Certificate2Collection certificates)
		{
			// Replaces the earlier list rather than appending, so a repeated call leaves only the
			// latest set.
			this.encryptionCertificates = new List<M.ICertificate>();
			foreach (S.X509Certificates.X509Certificate2 x509 in certificates)
			{
				// The stored entry is the one returned by the security manager, not a wrapper of
				// the raw X509 object.
				this.encryptionCertificates.Add(M.SecurityManager.Instance.AddCertificate(x509));
			}
		}



		/// <summary>
		/// Sets the encryption as successfull.
		/// </summary>
		public void SetEncryptionSuccess()
		{
			this.encryptionDecoded = true;
		}




		/// <summary>
		/// Gets a value indicating whether encryption was decoded.
		/// </summary>
		/// <value>
		///   <c>true</c> if [encryption decoded]; otherwise, <c>false</c>.
		/// </value>
		public bool EncryptionDecoded
		{
			get { return this.encryptionDecoded; }
		}


		/// <summary>
		/// Gets the encryption algorithm.
		/// </summary>
		/// <value>
		/// The encryption algorithm.
		/// </value>
		public S.Pkcs.AlgorithmIdentifier EncryptionAlgorithm
		{
			get { return this.encryptionAlgorithm; }
		}




		/// <summary>
		/// Gets the encryption issuer. If not null the issuer of decrypting certificate should match this one.
		/// </summary>
		/// <value>
		/// The encryption issuer.
		/// </value>
		public X509IssuerSerial EncryptionIssuer
		{
			get { return this.encryptionIssuer; }
		}



		/// <summary>
		/// Gets a value indicating whether this <see cref="SMimeInfo"/> is encrypted.
		/// </summary>
		/// <value>
		///   <c>true</c> if encrypted; otherwise, <c>false</c>.
		/// </value>
		public bool IsEncrypted
		{
			get { return this.EncryptionAlgorithm != null; }
		}

		/// <summary>
		/// Gets the encryption certificates.
		/// </summary>
		/// <value>
		/// The encryption certificates.
		/// </value>
		public IList<M.ICertificate> EncryptionCertificates
		{
			get { return this.encryptionCertificates; }
		}



		/// <summary>
		/// Reports an error when decryption did not finish, when no encryption certificate is
		/// known, or when any of them fails validation. An empty list counts as an error even after
		/// successful decoding.
		/// </summary>
		public bool HasEncryptionError()
		{
			return !this.encryptionDecoded || this.EncryptionCertificates.Count == 0 || this.EncryptionCertificatesValidate() != null;
		}


		/// <summary>
		/// Validates the encryption certificates.
		/// </summary>
		/// <returns>Null or a validation error if any certificate is not valid.</returns>
		public M.ValidationError EncryptionCertificatesValidate()
		{
			// Stops at the first failing certificate, so only that one error is returned; null
			// means every certificate passed or the list is empty.
			M.ValidationError error = null;
			foreach (M.ICertificate cert in this.encryptionCertificates)
			{
				error = cert.Validate(true);
				if (error != null)
				{
					break;
				}
			}
			return error;
		}



		/// <summary>
		/// Sets the signed message and validates it.
		/// </summary>
		/// <param name="signedCms">The signed message.</param>
		public void SetSignature(S.Pkcs.SignedCms signedCms)
		{
			// Set before the null check, so a null message still counts as signed but has no
			// signer data to validate.
			this.isSigned = true;
			this.signedCms = signedCms;
			// Resets the validation state; SignatureCertificatesValidate must be called afterwards
			// to evaluate the signers.
			this.signValidated = false;
			this.hasValidationError = false;
			if (signedCms != null)
			{
				this.addCertificatesToStorage(signedCms);
			}
		}

		/// <summary>
		/// Signatures the certificates validate.
		/// </summary>
		/// <param name="signValidated">if set to <c>true</c> [signature validated].</param>
		public void SignatureCertificatesValidate(bool signValidated)
		{
			this.signValidated = signValidated;
			// Signers are appended to the existing list, so calling this twice for the same
			// message duplicates every entry.
			checkAndPairSignatureCertificates(this.signedCms);
		}



		/// <summary>
		/// Adds the certificates and signer certificates to storage.
		/// </summary>
		/// <param name="signedCms">The signed CMS.</param>
		private void addCertificatesToStorage(S.Pkcs.SignedCms signedCms)
		{
			// Signer certificates and bundled chain certificates are both registered, so later
			// lookups by serial number can find them.
			foreach (S.Pkcs.SignerInfo info in signedCms.SignerInfos)
			{
				M.SecurityManager.Instance.AddCertificate(info.Certificate);
			}

			foreach (S.X509Certificates.X509Certificate2 x509 in signedCms.Certificates)
			{
				M.SecurityManager.Instance.AddCertificate(x509);
			}
		}



		/// <summary>
		/// Checks and pairs signature certificates.
		/// </summary>
		/// <param name="signedCms">The signed CMS.</param>
		private void checkAndPairSignatureCertificates(S.Pkcs.SignedCms signedCms)
		{
			// With no envelope or no signed data, the validation flag keeps its previous value and
			// no signers are recorded.
			if (this.Envelope == null || signedCms == null) return;

			string email = this.Envelope.From.Address;
			if (email == null)
			{
				// A missing From address becomes empty, so the case-insensitive comparison in
				// SignerValidationInfo gets a non-null argument.
				email = string.Empty;
			}

			this.hasValidationError = false;

			foreach (S.Pkcs.SignerInfo info in signedCms.SignerInfos)
			{
				// Uses the flag passed to SignatureCertificatesValidate, so every signer shares
				// the same content-validation result.
				SignerValidationInfo vinfo = new SignerValidationInfo(info, email, this.SignValidated);
				this.signerValidationInfos.Add(vinfo);
				if (vinfo.MatchesEmail)
				{
					// If several signers match, the last matching one is kept.
					this.signEmailMatchingCertificate = vinfo.Certificate;
				}

				if (vinfo.HasCertificateError || vinfo.HasTimeError || vinfo.HasSignValidationError)
				{
					this.hasValidationError = true;
				}
			}

			// No signer matches the sender address, so the whole signature counts as failed even
			// if each signer is otherwise fine.
			if (this.signEmailMatchingCertificate == null)
			{
				this.hasValidationError = true;
			}

			// Address pairs are merged only when every signer passed all checks, so a failed
			// signature never links a certificate to the sender.
			if (!this.hasValidationError)
			{
				// Pair signing certificates to eamils.
				foreach (SignerValidationInfo vinfo in this.signerValidationInfos)
				{
					M.ICertificate cert = vinfo.Certificate;
					if (cert != null)
					{
						// Each signer certificate gets a pairing, but its priority depends on
						// whether its address matched.
						cert.MergeEmailPairs(new M.ICertificateEmailPair[] { new MailClient.Storage.Data.CertificateEmailPair(this.Envelope.From.Address, vinfo.Time, vinfo.MatchesEmail ? M.CertificateEmailPairPriorities.UsedMatchesSender : M.CertificateEmailPairPriorities.Used) });
					}
					// The preferred encryption certificate is paired as well. Its priority also
					// follows the signer's address match.
					cert = vinfo.PreferedEncryption;
					if (cert != null)
					{
						cert.MergeEmailPairs(new M.ICertificateEmailPair[] { new MailClient.Storage.Data.CertificateEmailPair(this.Envelope.From.Address, vinfo.Time, vinfo.MatchesEmail ? M.CertificateEmailPairPriorities.PrefferedMatchesSender : M.CertificateEmailPairPriorities.Preffered) });
					}
				}
			}
		}



		/// <summary>
		/// Gets a value indicating whether this message is signed.
		/// </summary>
		/// <value>
		///   <c>true</c> if signed; otherwise, <c>false</c>.
		/// </value>
		public bool IsSigned
		{
			get { return this.isSigned;  }
		}

		/// <summary>
		/// Gets a value indicating whether [signature validated].
		/// </summary>
		/// <value>
		///   <c>true</c> if [sign validated]; otherwise, <c>false</c>.
		/// </value>
		public bool SignValidated
		{
			get
			{
				return this.signValidated;
			}
		}



		/// <summary>
		/// Gets a value indicating whether has signature error.
		/// </summary>
		/// <value>
		///   <c>true</c> if [has signature error]; otherwise, <c>false</c>.
		/// </value>
		public bool HasSignatureError { get { return !this.SignValidated || hasValidationError; } }



		/// <summary>
		/// Gets the sign validating infos.
		/// </summary>
		/// <value>
		/// The sign validating infos.
		/// </value>
		public IList<SignerValidationInfo> SignerValidationInfos
		{
			// Callers get a read-only view; the list itself can still grow if
			// SignatureCertificatesValidate runs again.
			get { return this.signerValidationInfos.AsReadOnly(); }
		}



		/// <summary>
		/// Gets the envelope.
		/// </summary>
		/// <value>
		/// The envelope.
		/// </value>
		public IMailEnvelope Envelope
		{
			get { return this.mailEnvelope; }
		}


		/// <summary>
		/// Holds information about validation process during message signing.
		/// </summary>
		public class SignerValidationInfo
		{
			/// <summary>
			/// The signing certiticate
			/// </summary>
			private M.ICertificate certificate;

			/// <summary>
			/// Signing algorithm used to sign the message.
			/// </summary>
			private S.Oid signatureAlgorithm;

			/// <summary>
			/// The certificate validation error. Null if there was no error.
			/// </summary>
			private M.ValidationError validationError;


			/// <summary>
			/// The prefered encryption
			/// </summary>
			private M.ICertificate preferedEncryption;




			/// <summary>
			/// Time of signature.
			/// </summary>
			private DateTime time;

			/// <summary>
			/// true if there is no time error (time is in proper range). true by default.
			/// </summary>
			private bool timeOk;

			/// <summary>
			/// String of emails from the signing certificate.
			/// </summary>
			private string emails;

			/// <summary>
			/// True if some of the email address match sender address (From).
			/// </summary>
			private bool matchesEmail;


			/// <summary>
			/// True if the sing validation in mail content was successfull.
			/// </summary>
			private bool signValidated;

			/// <summary>
			/// Reads the signing time, checks its range, registers and validates the signer
			/// certificate, matches its addresses against the sender, and finds the preferred
			/// encryption certificate. The preference step comes last because it returns early.
			/// </summary>
			public SignerValidationInfo(S.Pkcs.SignerInfo info, string senderEmail, bool signValidated)
			{
				this.signValidated = signValidated;
				this.signatureAlgorithm = info.DigestAlgorithm;
				foreach (S.CryptographicAttributeObject att in info.SignedAttributes)
				{
					// Only the first value of the first signing-time attribute is used; both loops
					// break after it.
					if (att.Oid.Value == "1.2.840.113549.1.9.5")
					{
						foreach (S.AsnEncodedData asn in att.Values)
						{
							S.Pkcs.Pkcs9SigningTime st = asn as S.Pkcs.Pkcs9SigningTime;
							if (st != null)
							{
								try
								{
									this.time = st.SigningTime;
								}
								catch (S.CryptographicException)
								{
									// There seem to be some problems with exchange server date encoding.
									// The default S/MIME implementation is really strict.
									// Here we will check for seconds encoded as "60" and roll them over to the next minute.

									if (st.RawData.Length == 15 && st.RawData[13] == 48 && st.RawData[12] == 54)
									{
										st.RawData[12] = 48; // 6 -> 0
										try
										{
											this.time = st.SigningTime;
											// Because the seconds were rewritten, one minute is
											// added back so the result equals the instant the
											// encoding meant.
											this.time = this.time.AddMinutes(1);
										}
										catch (S.CryptographicException)
										{
										}
									}
								}
							}
							break;
						}
						break;
					}
				}

				this.timeOk = true;
				// MinValue means the signing time was missing or could not be parsed, which counts
				// as a time error.
				if (this.time == DateTime.MinValue)
				{
					this.timeOk = false;
				}
				else
				{
					TimeSpan span = DateTime.Now.Subtract(this.time);
					// Allows up to 25 hours of clock and time-zone skew. For example, a time 24
					// hours ahead passes, and 25 hours ahead fails.
					if (span.TotalHours <= -25) // Signed in the future.
					{
						this.timeOk = false;
					}
				}

				this.certificate = MailClient.Security.SecurityManager.Instance.AddCertificate(info.Certificate);

				// AddCertificate may return null; then no address match is attempted, and
				// HasCertificateError reports the missing certificate.
				if (this.certificate != null)
				{
					this.validationError = this.certificate.Validate(true); // Allow unknown errors in case user has internet disconnected.

					StringBuilder b = new StringBuilder();
					int i = 0;
					// All subject "E" values are joined for display as "a, b"; matching ignores
					// case and culture.
					foreach (string email in this.certificate.SubjectValues["E"])
					{
						if (email.Equals(senderEmail, StringComparison.InvariantCultureIgnoreCase))
						{
							this.matchesEmail = true;
						}
						if (i++ > 0)
						{
							b.Append(", ");
						}
						b.Append(email);
					}
					this.emails = b.ToString();
				}

				// ASN1 https://stackoverflow.com/questions/9411581/convert-microsoft-cryptographicattributeobject-to-textual-form
				foreach (S.CryptographicAttributeObject att in info.SignedAttributes)
				{
					if (att.Oid.Value == "1.2.840.113549.1.9.16.2.11")
					{
						foreach (S.AsnEncodedData asn in att.Values)
						{
							// Cleared for each value, but only the first value is processed
							// because the return below ends the constructor.
							this.preferedEncryption = null;
							var asnKeyPreference = new MailClient.Security.ASN1EncryptionKeyPreference(asn.RawData);
							// Without a serial number no lookup is made, and the preferred
							// certificate stays null.
							if (!string.IsNullOrEmpty(asnKeyPreference.SerialNumber))
							{
								var certslist = MailClient.Security.SecurityManager.Instance.FindCertificatesBySerialNumber(asnKeyPreference.SerialNumber);

								foreach (var cert in certslist)
								{
									// Serial numbers are not unique across issuers, so each
									// candidate must pass Matches; the first match wins.
									if (asnKeyPreference.Matches(cert))
									{
										this.preferedEncryption = cert;
										break;
									}
								}
							}

							// Ends the constructor. All earlier steps must stay above this
							// attribute loop.
							return;
						}
						break;
					}
				}
			}

			/// <summary>
			/// Gets the signature algorithm.
			/// </summary>
			/// <value>
			/// The signature algorithm.
			/// </value>
			public System.Security.Cryptography.Oid SignatureAlgorithm
			{
				get { return this.signatureAlgorithm; }
			}



			/// <summary>
			/// Gets the certificate.
			/// </summary>
			/// <value>
			/// The certificate.
			/// </value>
			public M.ICertificate Certificate
			{
				get { return this.certificate; }
			}


			/// <summary>
			/// Gets the certificate validation error. Null if there was no error.
			/// </summary>
			/// <value>
			/// The certificate validation error.
			/// </value>
			public M.ValidationError CertificateValidationError
			{
				get { return this.validationError; }
			}



			/// <summary>
			/// Gets a value indicating whether this instance has certificate error.
			/// </summary>
			/// <value>
			/// 	<c>true</c> if this instance has certificate error; otherwise, <c>false</c>.
			/// </value>
			public bool HasCertificateError { get { return this.Certificate == null || this.validationError != null; } }



			/// <summary>
			/// Gets the time.
			/// </summary>
			/// <value>
			/// The time.
			/// </value>
			public DateTime Time
			{
				get { return this.time; }
			}



			/// <summary>
			/// Gets a value indicating whether this instance has time error.
			/// </summary>
			/// <value>
			/// 	<c>true</c> if this has time error; otherwise, <c>false</c>.
			/// </value>
			public bool HasTimeError { get { return !this.timeOk; } }



			/// <summary>
			/// Gets the emails.
			/// </summary>
			/// <value>
			/// The emails.
			/// </value>
			public string Emails
			{
				get { return this.emails; }
			}



			/// <summary>
			/// Gets a value indicating whether instance of this certificates' emails match sender email address.
			/// </summary>
			/// <value>
			/// 	<c>true</c> if [matches email]; otherwise, <c>false</c>.
			/// </value>
			public bool MatchesEmail
			{
				get { return this.matchesEmail; }
			}




			/// <summary>
			/// Gets the prefered certificate the sender wants to be used when he will send encrypted message to us.
			/// </summary>
			/// <value>
			/// The prefered encryption.
			/// </value>
			public M.ICertificate PreferedEncryption
			{
				get { return this.preferedEncryption; }
			}



			/// <summary>
			/// Gets a value indicating whether instance has the error of sign validation.
			/// </summary>
			/// <value>
			///   <c>true</c> if has sign validation error; otherwise, <c>false</c>.
			/// </value>
			public bool HasSignValidationError
			{
				get { return !this.signValidated; }
			}


			/// <summary>
			/// Gets a value indicating whether this instance has any error.
			/// </summary>
			/// <value>
			///   <c>true</c> if this instance has any error; otherwise, <c>false</c>.
			/// </value>
			public bool HasAnyError
			{
				// Unlike the error check in SMimeInfo, this also counts a missing address match
				// for this single signer.
				get { return this.HasSignValidationError || this.HasCertificateError || this.HasTimeError || !this.MatchesEmail; }
			}
		}
	}



}
