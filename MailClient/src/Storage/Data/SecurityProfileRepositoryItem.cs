using System;

namespace MailClient.Storage.Data
{
	/// <summary>
	/// A security profile: the algorithms and certificates used to sign and encrypt messages.
	/// Certificates are referred to by their oid in the certificate repository; 0 is none.
	/// </summary>
	public class SecurityProfileRepositoryItem : RepositoryItem, ISecurityProfileRepositoryItem
	{
		private SecurityProfileObjectFlags flags;
		private string name;
		private string encryptionAlgorithm;
		private int encryptionAlgorithmKeyLength;
		private ulong encryptionCertificate;
		private string signatureAlgorithm;
		private ulong signatureCertificate;

		/// <summary>
		/// An oid of 0 marks a profile not yet stored in the repository.
		/// </summary>
		public SecurityProfileRepositoryItem(SecurityProfileObjectFlags flags, string name, string encryptionAlgorithm, int encryptionAlgorithmKeyLength, ulong encryptionCertificate, string signatureAlgorithm, ulong signatureCertificate)
			: this(0, flags, name, encryptionAlgorithm, encryptionAlgorithmKeyLength, encryptionCertificate, signatureAlgorithm, signatureCertificate)
		{
		}

		public SecurityProfileRepositoryItem(ulong oid, SecurityProfileObjectFlags flags, string name, string encryptionAlgorithm, int encryptionAlgorithmKeyLength, ulong encryptionCertificate, string signatureAlgorithm, ulong signatureCertificate)
			: base(oid)
		{
			this.flags = flags;
			this.name = name;
			this.encryptionAlgorithm = encryptionAlgorithm;
			this.encryptionAlgorithmKeyLength = encryptionAlgorithmKeyLength;
			this.encryptionCertificate = encryptionCertificate;
			this.signatureAlgorithm = signatureAlgorithm;
			this.signatureCertificate = signatureCertificate;
		}

		public SecurityProfileObjectFlags Flags
		{
			get { return flags; }
			set { flags = value; }
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public string EncryptionAlgorithm
		{
			get { return encryptionAlgorithm; }
			set { encryptionAlgorithm = value; }
		}

		public int EncryptionAlgorithmKeyLength
		{
			get { return encryptionAlgorithmKeyLength; }
			set { encryptionAlgorithmKeyLength = value; }
		}

		public ulong EncryptionCertificate
		{
			get { return encryptionCertificate; }
			set { encryptionCertificate = value; }
		}

		public string SignatureAlgorithm
		{
			get { return signatureAlgorithm; }
			set { signatureAlgorithm = value; }
		}

		public ulong SignatureCertificate
		{
			get { return signatureCertificate; }
			set { signatureCertificate = value; }
		}

		/// <summary>
		/// The copy has oid 0, so it is stored as a new profile.
		/// </summary>
		public override IRepositoryItem Copy()
		{
			return new SecurityProfileRepositoryItem(0, flags, name, encryptionAlgorithm, encryptionAlgorithmKeyLength, encryptionCertificate, signatureAlgorithm, signatureCertificate);
		}
	}
}
