using System;

namespace MailClient.Storage.Data
{
	/// <summary>
	/// Stores the history of instant messages.
	/// </summary>
	public interface IIMMessageRepository : IRepository<IIMMessageRepositoryItem>, IRepositoryBase, IDisposable
	{
	}
}
