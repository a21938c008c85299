using System;
using System.IO;
using MailClient.Mail;
using MailClient.Storage.Data;
using Folder = MailClient.Storage.Application.Folder;

namespace MailClient.Storage.Synchronization
{
	/// <summary>
	/// A mail synchronizer that also hands out the parts of a message that are kept on the server,
	/// downloading a part the first time it is read. The part name is the stored one: "TEXT" for
	/// the message itself, "1", "1.2" for its subparts.
	/// </summary>
	internal interface IMailItemSynchronizer : IItemSynchronizer<IMailRepositoryItem>
	{
		/// <summary>
		/// Returns the header of the part, with the empty line that ends it.
		/// </summary>
		Stream GetItemHeader(Folder folder, IMailRepositoryItem item, IStoredMimePart part, string partName);

		/// <summary>
		/// Returns the body of the part, as it is transferred when encoded is true and decoded
		/// otherwise.
		/// </summary>
		Stream GetItemContent(Folder folder, IMailRepositoryItem item, IStoredMimePart part, string partName, bool encoded);

		/// <summary>
		/// Returns a URL under which the server hands the message out, or null when it has none.
		/// </summary>
		Uri GetItemUri(Folder folder, IMailRepositoryItem item);

		Uri GetItemUri(Folder folder, IMailRepositoryItem item, IMimePart part, string partName);
	}
}
