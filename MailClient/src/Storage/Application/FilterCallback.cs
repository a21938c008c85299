/*
 * Delegate that takes one TItem and returns a bool verdict for it.
 */
namespace MailClient.Storage.Application
{
	public delegate bool FilterCallback<TItem>(TItem item);
}
