/*
 * Selects which providers SetWork queues for an owner.
 */
namespace MailClient.UI.History.Provider
{
	public enum HistoryType
	{
		Communication,
		Attachment
	}
}
