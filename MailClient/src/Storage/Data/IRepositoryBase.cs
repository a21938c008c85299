/*
 * Base storage contract: read the free page count, and compact by a given number of pages.
 */
using System;
using MailClient.Contact;
using MailClient.Mail;
using MailClient.Storage.Journal;

using MailClient.Storage;
using MailClient.Storage.Query;

namespace MailClient.Storage.Data
{
	public interface IRepositoryBase : IDisposable
	{
		long GetFreePageCount();

		void Compact(long pages);
	}
}
