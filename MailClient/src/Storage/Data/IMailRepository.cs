/*
 * Mail storage contract: generic repository operations, writing a message part's header or content
 * from a stream by part name, and lookups by category and by display name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MailClient;
using MailClient.Mail;
using MailClient.Storage;
using MailClient.Storage.Data.Kernel;
using MailClient.Storage.Application;
using MailClient.Storage.Query;
using MailClient.Storage.Synchronization;

namespace MailClient.Storage.Data
{
	public interface IMailRepository : IRepository<IMailRepositoryItem>, IRepositoryBase, IDisposable
	{
		void SetPartHeader(IMailRepositoryItem item, string name, Stream header);

		void SetPartContent(IMailRepositoryItem item, string name, Stream content, bool encoded);

		IEnumerable<IMailRepositoryItem> FindMailsByCategories(ICategoryRepositoryItem category);

		IEnumerable<MailAddress> FindAddressesByDisplayName(string displayName);
	}
}
