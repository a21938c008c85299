/*
 * Offline synchronization levels with the implicit values 0 (None) to 3 (BodyAndAttachments).
 */
namespace MailClient.Storage.Application
{
	public enum OfflineSynchronizationMode
	{
		None,

		Headers,

		Body,

		BodyAndAttachments
	}
}
