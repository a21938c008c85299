/*
 * Base stored item: a ulong Oid, and a Copy whose result is typed as IRepositoryItem.
 */
namespace MailClient.Storage.Data
{
	public interface IRepositoryItem
	{
		ulong Oid { get; }

		IRepositoryItem Copy();
	}
}
