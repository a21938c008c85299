/*
 * Holds one contact for the SQLite repository and loads its emails, homepages, telephones,
 * addresses, instant messengers and category relations from the store only on first access. Loaded
 * lists are cached in base-class fields that a per-instance lock guards, and the getters hand out
 * read-only copies. Add and Remove methods update that cache and pass the change on to the store.
 * The avatar and card are kept as named byte properties of the contact's Oid. Copy builds a
 * detached ContactRepositoryItem with Oid 0 from fully loaded data.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

using MailClient.Contact;
using MailClient.Collections;

namespace MailClient.Storage.Data.SQLite
{
	/// <summary>
	/// A null store marks an item not bound to the database; most members then fall back to
	/// in-memory behaviour.
	/// </summary>
	class DbContactRepositoryItem : ContactRepositoryItem
	{
		internal DbContactRepository store;
		internal ICategoryRepository categoryStore;
		/// <summary>
		/// Serializes the lazy loads and the Add/Remove calls on the cached collections, so one
		/// item's list is not loaded twice or changed while it is being copied.
		/// </summary>
		private Object instanceLock = new object();

		/// <summary>
		/// The card argument is not forwarded; the base receives null, so the Card getter reads the
		/// card from the store on first use.
		/// </summary>
		public DbContactRepositoryItem(ulong oid, DbContactRepository store, ICategoryRepository categoryStore, ContactObjectFlags flags, ContactType type, Gender gender, DateTime birthday, ContactName name, string fileAs, string listSubscribe, string listUnsubscribe, string listHelp, List<ContactEmail> emails, List<ContactHomepage> homePages, List<ContactTelephone> telephones, List<ContactAddress> addresses, List<ContactIM> instantMessengers, string comment, string description, string organization, string title, List<string> languageList, Image avatar, iCalendar.Card card, string assistantsName, string assistantsPhone, string managersName, string managersPhone, string referredBy, string spouse, string children, DateTime anniversary, string hobbies, string department, DateTime created, DateTime updated, string profession, string office, string bankAccount, string accountId, ulong folderId, object uniqueId, object versionId, ulong synchronizationFlags, ulong oldFolderId, Schedule.ScheduleClass privacyClass, CategoryRelationList categories) : base(oid, flags, type, gender, birthday, name, fileAs, listSubscribe, listUnsubscribe, listHelp, emails, homePages, telephones, addresses, instantMessengers, comment, description, organization, title, languageList, avatar, null, assistantsName, assistantsPhone, managersName, managersPhone, referredBy, spouse, children, anniversary, hobbies, department, created, updated, profession, office, bankAccount, accountId, folderId, uniqueId, versionId, synchronizationFlags, oldFolderId, privacyClass, categories)
		{
			this.store = store;
			this.categoryStore = categoryStore;
		}

		/// <summary>
		/// Only scalar values are taken from item, and Name and LanguageList are copied into new
		/// objects. Collections, avatar, card and categories are passed as null, so each is loaded
		/// from store on first access.
		/// </summary>
		public DbContactRepositoryItem(ulong oid, DbContactRepository store, ICategoryRepository categoryStore, IContactRepositoryItem item) : base(oid, item.Flags, item.Type, item.Gender, item.Birthday, new ContactName(item.Name), item.FileAs, item.ListSubscribe, item.ListUnsubscribe, item.ListHelp, null, null, null, null, null, item.Comment, item.Description, item.Organization, item.Title, new List<string>(item.LanguageList), null, null, item.AssistantsName, item.AssistantsPhone, item.ManagersName, item.ManagersPhone, item.ReferredBy, item.Spouse, item.Children, item.Anniversary, item.Hobbies, item.Department, item.Created, item.Updated, item.Profession, item.Office, item.BankAccount, item.AccountId, item.FolderId, item.UniqueId, item.VersionId, item.SynchronizationFlags, item.OldFolderId, item.Class, null)
		{
			this.store = store;
			this.categoryStore = categoryStore;
		}

		public override ICollection<ContactEmail> Emails
		{
			get
			{
				// Without a store, the getter returns an empty list and ignores any emails list
				// given to the constructor.
				if (store == null)
					return new List<ContactEmail>().AsReadOnly();

				lock (instanceLock)
				{
					// A null field means not yet loaded, so the store is queried once and later
					// reads use the cache.
					if (emails == null)
						emails = store.LoadEmails(this);
					// Returning a copy keeps callers from changing the cache and keeps their
					// enumeration steady while Add or Remove runs.
					return new List<ContactEmail>(emails).AsReadOnly();
				}
			}
		}

		public override ICollection<ContactHomepage> HomePages
		{
			get
			{
				if (store == null)
					return new List<ContactHomepage>().AsReadOnly();

				lock (instanceLock)
				{
					if (homePages == null)
						homePages = store.LoadHomePages(this);
					return new List<ContactHomepage>(homePages).AsReadOnly();
				}
			}
		}

		public override ICollection<ContactTelephone> Telephones
		{
			get
			{
				if (store == null)
					return new List<ContactTelephone>().AsReadOnly();

				lock (instanceLock)
				{
					if (telephones == null)
						telephones = store.LoadTelephones(this);
					return new List<ContactTelephone>(telephones).AsReadOnly();
				}
			}
		}

		public override ICollection<ContactAddress> Addresses
		{
			get
			{
				if (store == null)
					return new List<ContactAddress>().AsReadOnly();

				lock (instanceLock)
				{
					if (addresses == null)
						addresses = store.LoadAddresses(this);
					return new List<ContactAddress>(addresses).AsReadOnly();
				}
			}
		}

		public override ICollection<ContactIM> InstantMessengers
		{
			get
			{
				if (store == null)
					return new List<ContactIM>().AsReadOnly();

				lock (instanceLock)
				{
					if (instantMessengers == null)
						instantMessengers = store.LoadIM(this);
					return new List<ContactIM>(instantMessengers).AsReadOnly();
				}
			}
		}

		public override ICollection<CategoryRelation> CategoryRelations
		{
			get
			{
				if (store == null)
					return new List<CategoryRelation>().AsReadOnly();

				lock (instanceLock)
				{
					// Relations come from categoryStore, although the guard above checks store.
					if (categoryRelations == null)
						categoryRelations = categoryStore.LoadRelations(this);
					return new List<CategoryRelation>(categoryRelations).AsReadOnly();
				}
			}
		}

		/// <summary>
		/// Setting the cache to null makes the next CategoryRelations read reload from
		/// categoryStore.
		/// </summary>
		internal void clearCategoryRelationCache()
		{
			lock (instanceLock)
				categoryRelations = null;
		}

		public override IEnumerable<CategoryRelation> AddCategoryRelation(IEnumerable<CategoryRelation> items)
		{
				lock (instanceLock)
				{
				// The store gets the current cache, which is null if it was never read, and its
				// return value is what the caller gets.
				if (store != null)
					return categoryStore.AddRelation(this, items, categoryRelations);
				categoryRelations.AddRange(items);
				return items;
			}
		}

		public override bool RemoveCategoryRelation(IEnumerable<CategoryRelation> items)
		{
				lock (instanceLock)
				{
					// Becomes true when any item is missing from the cache or the cache was never
					// loaded. For items {a, b} with only a cached, a is removed, true is returned,
					// and the store is still asked to remove both.
					bool not_removed = false;
					foreach (CategoryRelation item in items)
					{
						if (categoryRelations == null || !categoryRelations.Remove(item))
							not_removed = true;
					}
					// Store removal runs for every item, whether or not it was found in the cache.
					if (store != null)
						categoryStore.RemoveRelations(items);

					return not_removed;
				}
		}

		public override Image Avatar
		{
			get
			{
				// A loaded avatar is cached. If the store has no data, the field stays null and
				// each read queries the store again.
				if (this.avatar == null)
				{
					if (this.store == null)
						return null;

					byte[] imageData = this.store.LoadProperty(this.Oid, "avatar", "");
					if (imageData != null)
						avatar = Image.FromStream(new MemoryStream(imageData));
				}

				return avatar;
			}

			set
			{
				// The field is set first. A null value deletes the stored property instead of
				// writing an empty image.
				avatar = value;
				if (store != null)
				{
					if (value == null)
						store.RemoveProperty(this.Oid, "avatar", "");
					else
					{
						MemoryStream MemStr = new MemoryStream();
						// The image is always stored as PNG, whatever format it was loaded from.
						value.Save(MemStr, ImageFormat.Png);
						store.StoreProperty(this.Oid, "avatar", "", MemStr.GetBuffer());
					}
				}
			}
		}

		public override MailClient.iCalendar.Card Card
		{
			get
			{
				// With no store, a new empty Card is returned on every read and not cached. With a
				// store but no saved data, null is returned.
				if (this.card == null)
				{
					if (this.store == null)
						return new MailClient.iCalendar.Card();

					byte[] cardData = this.store.LoadProperty(this.Oid, "card", "");
					if (cardData != null)
						this.card = new MailClient.iCalendar.Card(new MemoryStream(cardData));
				}

				return this.card;
			}

			set
			{
				// A card can only be set once per instance. It is serialized with Compose and
				// saved as UTF-8 bytes.
				if (this.card == null)
				{
					this.card = value;
					if (store != null)
						store.StoreProperty(this.Oid, "card", "", Encoding.UTF8.GetBytes(value.Compose()));
				}
				else
					throw new InvalidOperationException(Resources.Storage.Data.CannotAddSecondCard);
			}
		}

		/// <summary>
		/// Works like AddCategoryRelation: the store adds the items and updates the emails cache,
		/// and without a store the items are appended in memory.
		/// </summary>
		public override IEnumerable<ContactEmail> AddEmail(IEnumerable<ContactEmail> items)
		{
				lock (instanceLock)
				{
				if (store != null)
					return store.AddEmail(this, items, emails);
				emails.AddRange(items);
				return items;
			}
		}

		/// <summary>
		/// Returns true if any email was not in the cache, and removes all of them from the store.
		/// </summary>
		public override bool RemoveEmail(IEnumerable<ContactEmail> items)
		{
				lock (instanceLock)
				{
					bool not_removed = false;
					foreach (ContactEmail item in items)
					{
						if (emails == null || !emails.Remove(item))
							not_removed = true;
					}
					if (store != null)
						store.RemoveEmails(items);

					return not_removed;
				}
		}

		/// <summary>
		/// Works like AddEmail, for homepages.
		/// </summary>
		public override IEnumerable<ContactHomepage> AddHomepage(IEnumerable<ContactHomepage> items)
		{
				lock (instanceLock)
				{
				if (store != null)
					return store.AddHomepage(this, items, homePages);
				homePages.AddRange(items);
				return items;
			}
		}

		/// <summary>
		/// Works like RemoveEmail, for homepages.
		/// </summary>
		public override bool RemoveHomepage(IEnumerable<ContactHomepage> items)
		{
				lock (instanceLock)
				{
					bool not_removed = false;
					foreach (ContactHomepage item in items)
					{
						if (homePages == null || !homePages.Remove(item))
							not_removed = true;
					}
					if (store != null)
						store.RemoveHomepages(items);

					return not_removed;
				}
		}

		/// <summary>
		/// Works like AddEmail, for telephones.
		/// </summary>
		public override IEnumerable<ContactTelephone> AddTelephone(IEnumerable<ContactTelephone> items)
		{
				lock (instanceLock)
				{
				if (store != null)
					return store.AddTelephone(this, items, telephones);
				telephones.AddRange(items);
				return items;
			}
		}

		/// <summary>
		/// Works like RemoveEmail, for telephones.
		/// </summary>
		public override bool RemoveTelephone(IEnumerable<ContactTelephone> items)
		{
				lock (instanceLock)
				{
					bool not_removed = false;
					foreach (ContactTelephone item in items)
					{
						if (telephones == null || !telephones.Remove(item))
							not_removed = true;
					}
					if (store != null)
						store.RemoveTelephones(items);

					return not_removed;
				}
		}

		/// <summary>
		/// Works like AddEmail, for addresses.
		/// </summary>
		public override IEnumerable<ContactAddress> AddAddress(IEnumerable<ContactAddress> items)
		{
				lock (instanceLock)
				{
				if (store != null)
					return store.AddAddress(this, items, addresses);
				addresses.AddRange(items);
				return items;
			}
		}

		/// <summary>
		/// Works like RemoveEmail, for addresses.
		/// </summary>
		public override bool RemoveAddress(IEnumerable<ContactAddress> items)
		{
				lock (instanceLock)
				{
					bool not_removed = false;
					foreach (ContactAddress item in items)
					{
						if (addresses == null || !addresses.Remove(item))
							not_removed = true;
					}
					if (store != null)
						store.RemoveAddresses(items);

					return not_removed;
				}
		}

		/// <summary>
		/// Works like AddEmail, for instant messengers.
		/// </summary>
		public override IEnumerable<ContactIM> AddIM(IEnumerable<ContactIM> items)
		{
				lock (instanceLock)
				{
				if (store != null)
					return store.AddIM(this, items, instantMessengers);
				instantMessengers.AddRange(items);
				return items;
			}
		}

		/// <summary>
		/// Works like RemoveEmail, for instant messengers.
		/// </summary>
		public override bool RemoveIM(IEnumerable<ContactIM> items)
		{
				lock (instanceLock)
				{
					bool not_removed = false;
					foreach (ContactIM item in items)
					{
						if (instantMessengers == null || !instantMessengers.Remove(item))
							not_removed = true;
					}
					if (store != null)
						store.RemoveIM(items);

					return not_removed;
				}
		}

		public override IRepositoryItem Copy()
		{
			// Reading through the properties makes each lazy collection load from the store before
			// it is copied. Each property is read twice, once for the capacity and once in the
			// loop, and each read returns a new snapshot.
			List<ContactEmail> emails = new List<ContactEmail>(this.Emails.Count);
			List<ContactHomepage> homepages = new List<ContactHomepage>(this.HomePages.Count);
			List<ContactTelephone> telephones = new List<ContactTelephone>(this.Telephones.Count);
			List<ContactAddress> addresses = new List<ContactAddress>(this.Addresses.Count);
			List<ContactIM> IMs = new List<ContactIM>(this.InstantMessengers.Count);
			CategoryRelationList categoryRelations = new CategoryRelationList(this.CategoryRelations.Count);
			
			// Each element is rebuilt with Oid 0, so the copy shares no database identity with the
			// original.
			foreach (ContactEmail item in this.Emails)
				emails.Add(new ContactEmail(0, item));

			foreach (ContactHomepage item in this.HomePages)
				homepages.Add(new ContactHomepage(0, item));

			foreach (ContactTelephone item in this.Telephones)
				telephones.Add(new ContactTelephone(0, item));

			foreach (ContactAddress item in this.Addresses)
				addresses.Add(new ContactAddress(0, item));

			foreach (ContactIM item in this.InstantMessengers)
				IMs.Add(new ContactIM(0, item));

			foreach (CategoryRelation item in this.CategoryRelations)
				categoryRelations.Add(new CategoryRelation(0, item));

			// The result is a plain ContactRepositoryItem with Oid 0 and no store. The avatar is
			// cloned only if it is already cached, since the field is read and not the property.
			// The card is always null.
			return new ContactRepositoryItem(0, this.Flags, this.Type, this.Gender, this.Birthday, new ContactName(this.name), this.FileAs, this.ListSubscribe, this.ListUnsubscribe, this.ListHelp, emails, homepages, telephones, addresses, IMs, this.Comment, this.Description, this.Organization, this.Title, new List<string>(this.LanguageList), this.avatar == null ? null : this.avatar.Clone() as Image, null, this.AssistantsName, this.AssistantsPhone, this.ManagersName, this.ManagersPhone, this.ReferredBy, this.Spouse, this.Children, this.Anniversary, this.Hobbies, this.Department, this.Created, this.Updated, this.Profession, this.Office, this.BankAccount, this.AccountId, this.FolderId, this.UniqueId, this.VersionId, this.SynchronizationFlags, this.OldFolderId, this.Class, categoryRelations);
		}
	}
}
