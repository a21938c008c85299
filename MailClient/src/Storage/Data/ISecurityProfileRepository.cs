using System;

namespace MailClient.Storage.Data
{
	/// <summary>
	/// Stores the security profiles (signing and encryption settings).
	/// </summary>
	public interface ISecurityProfileRepository : IRepository<ISecurityProfileRepositoryItem>, IRepositoryBase, IDisposable
	{
	}
}
