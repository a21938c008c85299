/*
 * Stored item that carries a settable string account id.
 */
namespace MailClient.Storage.Data
{
	public interface IRepositoryItemWithAccount : IRepositoryItem
	{
		string AccountId { get; set; }
	}
}
