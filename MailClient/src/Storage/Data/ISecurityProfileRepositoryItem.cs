/*
 * Security profile record with a name, flags, encryption and signature algorithms, a key length,
 * and two certificates held as ulong values.
 */
using System;
using MailClient.Security;

namespace MailClient.Storage.Data
{
	public interface ISecurityProfileRepositoryItem : IRepositoryItem
	{
		SecurityProfileObjectFlags Flags { get; set; }

		string Name { get; set; }

		string EncryptionAlgorithm { get; set; }

		int EncryptionAlgorithmKeyLength { get; set; }

		ulong EncryptionCertificate { get; set; }

		string SignatureAlgorithm { get; set; }

		ulong SignatureCertificate { get; set; }
	}
}
