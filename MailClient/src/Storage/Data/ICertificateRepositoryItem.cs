/*
 * Stored certificate record. It holds identity fields, the validity window from NotBefore to
 * NotAfter, the certificate both as an X509Certificate2 and as bytes, and its email pairs, which
 * change through the add and remove calls.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace MailClient.Storage.Data
{
	public interface ICertificateRepositoryItem : IRepositoryItem
	{
		string SerialNumber { get; }

		string Subject { get; }

		string Issuer { get; }

		string Thumbprint { get; }

		CertificateObjectFlags Flags { get; set; }

		string FriendlyName { get; }

		DateTime NotBefore { get; }

		DateTime NotAfter { get; }

		X509Certificate2 Certificate { get; }

		byte[] SerializedCertificate { get; }

		byte[] StoredData { get; }

		ICollection<CertificateEmailPair> EmailPairs { get; }
		
		IEnumerable<CertificateEmailPair> AddEmailPairs(IEnumerable<CertificateEmailPair> items);

		bool RemoveEmailPairs(IEnumerable<CertificateEmailPair> items);
	}
}
