/*
 * Internal MIME part that tracks header and content download state and a settable synchronization
 * key.
 */
namespace MailClient.Storage.Data
{
	internal interface IStoredMimePart : Mail.IMimePart
	{
		bool IsHeaderDownloaded { get; }

		bool IsContentDownloaded { get; }

		object SynchronizationKey { get; set; }
	}
}
