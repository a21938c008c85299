/*
 * Time zone store that adds a hash lookup using the Try pattern, returning a bool result plus an
 * out value.
 */
using System;
using MailClient;
using MailClient.Storage.Application;
using MailClient.Storage.Data.Kernel;

namespace MailClient.Storage.Data
{
	public interface ITimeZoneRepository : IRepository<ITimeZoneRepositoryItem>, IRepositoryBase, IDisposable
	{
		bool TryFindTimeZoneByHash(byte[] hash, out ITimeZoneRepositoryItem timeZone);
	}
}
