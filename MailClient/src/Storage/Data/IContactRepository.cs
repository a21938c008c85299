/*
 * Contact storage contract. For each of five child lists (emails, homepages, telephones, addresses
 * and messenger entries) it has an Add, a Load and a Modify call keyed by the parent contact. Raw
 * per-contact properties are read and written as byte arrays. Three lookups find contacts by
 * messenger id, by category or by uin, and only the messenger-id lookup returns a single contact.
 */
using System;
using System.Collections.Generic;
using MailClient;
using MailClient.Storage;
using MailClient.Storage.Data.Kernel;
using MailClient.Storage.Application;
using MailClient.Storage.Query;
using MailClient.Contact;

namespace MailClient.Storage.Data
{
	public interface IContactRepository : IRepository<IContactRepositoryItem>, IRepositoryBase, IDisposable
	{
		/// <summary>
		/// Each Add call takes the parent, the new entries and a target list, and returns a
		/// sequence of entries. The contact item interface has matching Add calls that take only
		/// the entries.
		/// </summary>
		IEnumerable<ContactEmail> AddEmail(IContactRepositoryItem parentItem, IEnumerable<ContactEmail> items, List<ContactEmail> targetList);

		IEnumerable<ContactHomepage> AddHomepage(IContactRepositoryItem parentItem, IEnumerable<ContactHomepage> items, List<ContactHomepage> targetList);

		IEnumerable<ContactTelephone> AddTelephone(IContactRepositoryItem parentItem, IEnumerable<ContactTelephone> items, List<ContactTelephone> targetList);

		IEnumerable<ContactAddress> AddAddress(IContactRepositoryItem parentItem, IEnumerable<ContactAddress> items, List<ContactAddress> targetList);

		IEnumerable<ContactIM> AddIM(IContactRepositoryItem parentItem, IEnumerable<ContactIM> items, List<ContactIM> targetList);

		List<ContactEmail> LoadEmails(IContactRepositoryItem parentItem);

		List<ContactHomepage> LoadHomePages(IContactRepositoryItem parentItem);

		List<ContactTelephone> LoadTelephones(IContactRepositoryItem parentItem);

		List<ContactAddress> LoadAddresses(IContactRepositoryItem parentItem);

		List<ContactIM> LoadIM(IContactRepositoryItem parentItem);

		void ModifyEmail(IContactRepositoryItem parentItem, IEnumerable<ContactEmail> items, IEnumerable<string> propertyNames);

		void ModifyHomepage(IContactRepositoryItem parentItem, IEnumerable<ContactHomepage> items, IEnumerable<string> propertyNames);

		void ModifyTelephone(IContactRepositoryItem parentItem, IEnumerable<ContactTelephone> items, IEnumerable<string> propertyNames);

		void ModifyAddress(IContactRepositoryItem parentItem, IEnumerable<ContactAddress> items, IEnumerable<string> propertyNames);

		void ModifyIM(IContactRepositoryItem parentItem, IEnumerable<ContactIM> items, IEnumerable<string> propertyNames);

		/// <summary>
		/// A property is addressed by item id, a name and a separate property id, and travels as
		/// raw bytes, so any encoding is left to the caller.
		/// </summary>
		byte[] LoadProperty(ulong itemId, string propertyName, string propertyId);

		void StoreProperty(ulong itemId, string propertyName, string propertyId, byte[] propertyData);

		IContactRepositoryItem FindContactByIMId(ulong id);

		IEnumerable<IContactRepositoryItem> FindContactsByCategories(ICategoryRepositoryItem category);

		IEnumerable<IContactRepositoryItem> FindContactBySpecificUin(string uin);
	}
}
