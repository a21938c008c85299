/*
 * Certificate store contract: generic repository operations, management of the email addresses
 * paired with each certificate, and a search by email.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using MailClient.Storage;
using MailClient.Storage.Data;
using MailClient.Storage.Data.Kernel;

namespace MailClient.Storage.Data
{
	public interface ICertificateRepository : IRepository<ICertificateRepositoryItem>, IRepositoryBase, IDisposable
	{
		IEnumerable<CertificateEmailPair> AddEmailPairs(ICertificateRepositoryItem parentItem, IEnumerable<CertificateEmailPair> items, List<CertificateEmailPair> targetList);

		List<CertificateEmailPair> LoadEmailPairs(ICertificateRepositoryItem parentItem);

		void ModifyEmailPairs(ICertificateRepositoryItem parentItem, IEnumerable<CertificateEmailPair> items, IEnumerable<string> propertyNames);

		/// <summary>
		/// Returns a sequence, so one address can match several certificates or none.
		/// </summary>
		IEnumerable<ICertificateRepositoryItem> FindCertificatesByEmail(string email);
    }
}
