/*
 * Contact record. It holds the person's name, dates, work and family fields, an avatar and a Card,
 * plus five child collections (emails, homepages, telephones, addresses and messenger entries),
 * each changed through paired Add and Remove calls. Folder, account, synchronization and category
 * members come from the interfaces it extends.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using MailClient.Mail;
using MailClient.Contact;
using MailClient.Security;
using MailClient.iCalendar;
using MailClient.Schedule;

namespace MailClient.Storage.Data
{
	public interface IContactRepositoryItem : IRepositoryItemWithFolder, IRepositoryItemWithAccount, ISynchronizableRepositoryItem, ICategorizableRepositoryItem, IRepositoryItem
	{
		/// <summary>
		/// This ContactObjectFlags Flags hides the ItemFlags Flags of
		/// ISynchronizableRepositoryItem. Code that holds the item as ISynchronizableRepositoryItem
		/// reaches the other property.
		/// </summary>
		ContactObjectFlags Flags { get; set; }

		ContactType Type { get; }

		ScheduleClass Class { get; set; }

		ContactName Name { get; }

		DateTime Birthday { get; set; }

		Gender Gender { get; set; }

		string FileAs { get; set; }

		string ListSubscribe { get; set; }

		string ListUnsubscribe { get; set; }

		string ListHelp { get; set; }

		/// <summary>
		/// The child collections have no setter, so the collection object itself cannot be replaced
		/// through this interface.
		/// </summary>
		ICollection<ContactEmail> Emails { get; }

		ICollection<ContactHomepage> HomePages { get; }

		ICollection<ContactTelephone> Telephones { get; }

		ICollection<ContactAddress> Addresses { get; }

		ICollection<ContactIM> InstantMessengers { get; }

		string Comment { get; set; }

		string Description { get; set; }

		string Organization { get; set; }

		string Title { get; set; }

		IList<string> LanguageList { get; }

		Image Avatar { get; set; }

		string AssistantsName { get; set; }

		string AssistantsPhone { get; set; }

		string ManagersName { get; set; }

		string ManagersPhone { get; set; }

		string ReferredBy { get; set; }

		string Spouse { get; set; }

		string Children { get; set; }

		DateTime Anniversary { get; set; }

		string Hobbies { get; set; }

		string Department { get; set; }

		DateTime Created { get; set; }

		DateTime Updated { get; set; }

		string Profession { get; set; }

		string Office { get; set; }

		string BankAccount { get; set; }

		IEnumerable<ContactEmail> AddEmail(IEnumerable<ContactEmail> items);

		IEnumerable<ContactHomepage> AddHomepage(IEnumerable<ContactHomepage> items);

		IEnumerable<ContactTelephone> AddTelephone(IEnumerable<ContactTelephone> items);

		IEnumerable<ContactAddress> AddAddress(IEnumerable<ContactAddress> items);

		IEnumerable<ContactIM> AddIM(IEnumerable<ContactIM> items);

		/// <summary>
		/// The Remove calls report a bool, while the Add calls return the entries as a sequence.
		/// </summary>
		bool RemoveEmail(IEnumerable<ContactEmail> items);

		bool RemoveHomepage(IEnumerable<ContactHomepage> items);

		bool RemoveTelephone(IEnumerable<ContactTelephone> items);

		bool RemoveAddress(IEnumerable<ContactAddress> items);

		bool RemoveIM(IEnumerable<ContactIM> items);

		Card Card { get; set; }
	}
}
