/*
 * Schedule storage contract: generic repository operations, per-item attendee management, raw
 * property bytes by item id and name, and a category lookup. Unlike the contact repository's
 * property calls, these take no separate property id.
 */
using System;
using System.Collections.Generic;
using MailClient;
using MailClient.Storage;
using MailClient.Storage.Data;
using MailClient.Storage.Data.Kernel;
using MailClient.Storage.Application;
using MailClient.Storage.Query;
using MailClient.Schedule;
using MailClient.Schedule.Recurrence;
using MailClient.TimeZone;
using MailClient.Security;
using MailClient.Contact;
using MailClient.Attachments;

namespace MailClient.Storage.Data
{
	public interface IScheduleRepository : IRepository<IScheduleRepositoryItem>, IRepositoryBase, IDisposable
	{
		/// <summary>
		/// Takes a target list as well as the parent and the attendees, and returns a sequence of
		/// attendees.
		/// </summary>
		IEnumerable<Attendee> AddAttendee(IScheduleRepositoryItem parentItem, IEnumerable<Attendee> items, List<Attendee> targetList);

		List<Attendee> LoadAttendees(IScheduleRepositoryItem parentItem);

		void ModifyAttendee(IScheduleRepositoryItem parentItem, IEnumerable<Attendee> items, IEnumerable<string> propertyNames);

		byte[] LoadProperty(ulong itemId, string propertyName);

		void StoreProperty(ulong itemId, string propertyName, byte[] propertyData);

		IEnumerable<IScheduleRepositoryItem> FindSchedulesByCategories(ICategoryRepositoryItem category);
	}
}
