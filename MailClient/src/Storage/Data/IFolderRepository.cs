using System;

namespace MailClient.Storage.Data
{
	/// <summary>
	/// Stores the folder tree.
	/// </summary>
	public interface IFolderRepository : IRepository<IFolder>, IRepositoryBase, IDisposable
	{
	}
}
