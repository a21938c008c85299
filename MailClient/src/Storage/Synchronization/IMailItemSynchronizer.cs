using System;
using System.IO;
using MailClient.Mail;
using MailClient.Storage.Data;
using Folder = MailClient.Storage.Application.Folder;

namespace MailClient.Storage.Synchronization
{
	/// <summary>
	/// An item synchronizer for messages that can also fetch a part's header or content from the
	/// server when it is not stored yet, and name the message or part on the server.
	/// </summary>
	internal interface IMailItemSynchronizer : IItemSynchronizer<IMailRepositoryItem>
	{
		Stream GetItemHeader(Folder folder, IMailRepositoryItem item, IStoredMimePart part, string partName);

		/// <summary>
		/// With encoded set, the content comes as it is transferred, not decoded.
		/// </summary>
		Stream GetItemContent(Folder folder, IMailRepositoryItem item, IStoredMimePart part, string partName, bool encoded);

		Uri GetItemUri(Folder folder, IMailRepositoryItem item, IMimePart part, string partName);

		Uri GetItemUri(Folder folder, IMailRepositoryItem item);
	}
}
