/*
 * Stored item with settable FolderId and MoveFolderId values.
 */
namespace MailClient.Storage.Data
{
	public interface IRepositoryItemWithFolder : IRepositoryItem
	{
		ulong FolderId { get; set; }

		ulong MoveFolderId { get; set; }
	}
}
