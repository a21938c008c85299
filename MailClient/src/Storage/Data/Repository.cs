/*
 * Holds the in-memory records the storage layer passes around: a base record carrying a storage
 * identifier, a folder record and a contact record. A folder keeps its extra properties in a
 * dictionary that is shared copy-on-write. Each read of Properties hands out a new wrapper, and a
 * wrapper's first write replaces the folder's dictionary with a fresh copy, so wrappers taken
 * earlier keep reading the old contents. A contact exposes most of its lists as read-only views
 * and changes them only through its Add and Remove methods. Both records map their own flag enum
 * onto ItemFlags by a plain numeric cast for synchronization.
 */
using System;
using System.Collections.Generic;
using MailClient.Storage.Query;

namespace MailClient.Storage.Data
{
	/// <summary>
	/// Base for stored records: holds the storage identifier fixed at construction and requires
	/// each subclass to supply its own Copy.
	/// </summary>
	public abstract class RepositoryItem : IRepositoryItem
	{
		/// <summary>
		/// Set only by the constructor; no member here changes it afterwards, so Oid stays fixed
		/// for the object's lifetime.
		/// </summary>
		private ulong oid;

	 	/// <summary>
	 	/// Each subclass decides how deep the copy goes and which identifier the copy gets, so
	 	/// callers must not assume the copy keeps this Oid.
	 	/// </summary>
	 	public abstract IRepositoryItem Copy();
	
		public RepositoryItem(ulong oid)
		{
			this.oid = oid;
		}
	
		/// <summary>
		/// Storage identifier
		/// </summary>
		public ulong Oid
		{
			get { return this.oid; }
		}
	}
	/// <summary>
	/// Folder record; its custom properties are shared with Properties wrappers through the
	/// properties field, which Modify in PropertiesDictionary may swap for a new dictionary.
	/// </summary>
	public class Folder : RepositoryItem, IFolder, ISynchronizableRepositoryItem
	{
	   	/// <summary>
	   	/// Synchronization identifiers are held as plain objects and passed through unchanged,
	   	/// including by Copy, which hands the same references to the copy.
	   	/// </summary>
	   	private object uniqueId;
		private object versionId;
		
		private ulong parentFolderId;
		private string name;
		private char delimiter;
		private string path;
		
		/// <summary>
		/// Null until a caller assigns one; no constructor sets it.
		/// </summary>
		private QueryDefinition itemQuery = null;
		
		private FolderFlags flags;

		/// <summary>
		/// Replaced, never edited in place, by PropertiesDictionary.Modify on a wrapper's first
		/// write, so a dictionary once handed to a wrapper is never changed through another
		/// wrapper.
		/// </summary>
		private IDictionary<string, object> properties;
	
		/// <summary>
		/// Delegates to the full constructor with Oid 0 and keeps the given synchronization
		/// identifiers.
		/// </summary>
		public Folder(ulong parentFolderId, string name, char delimiter, string path, FolderFlags flags, object uniqueId, object versionId)
			: this(0, parentFolderId, name, delimiter, path, flags, uniqueId, versionId)
		{ }
		/// <summary>
		/// A local folder, without synchronization identifiers.
		/// </summary>
		public Folder(ulong parentFolderId, string name, char delimiter, string path, FolderFlags flags)
			: this(0, parentFolderId, name, delimiter, path, flags, null, null)
		{ }
	
		/// <summary>
		/// Full constructor; every other constructor here and Copy end up in this one, which always
		/// starts the folder with an empty properties dictionary.
		/// </summary>
		public Folder(ulong oid, ulong parentFolderId, string name, char delimiter, string path, FolderFlags flags, object uniqueId, object versionId)
			: base(oid)
		{
			this.name = name;
			this.delimiter = delimiter;
			this.path = path;
			this.parentFolderId = parentFolderId;
			this.flags = flags;
			this.properties = new Dictionary<string, object>();
			
			this.uniqueId = uniqueId;
			this.versionId = versionId;
		}
	
		public ulong ParentFolderId
		{
			get { return this.parentFolderId; }
			set { this.parentFolderId = value; }
		}
	
		public string Name
		{
			get { return this.name; }
			set { this.name = value; }
		}
	
		public char Delimiter
		{
			get { return this.delimiter; }
			set { this.delimiter = value; }
		}
	
		public string Path
		{
			get { return this.path; }
			set { this.path = value; }
		}
	
		public QueryDefinition ItemQuery
		{
			get { return this.itemQuery; }
			set { this.itemQuery = value; }
		}
	
		public FolderFlags Flags
		{
			get { return flags; }
			set { flags = value; }
		}
	
		#region ISynchronizableRepositoryItem Members
	
		/// <summary>
		/// Casting between enums keeps the underlying number, so flag bits pass between FolderFlags
		/// and ItemFlags unchanged in both directions; a bit means the same thing on both sides
		/// only if both enums give it the same value.
		/// </summary>
		ItemFlags ISynchronizableRepositoryItem.Flags
		{
			get { return (ItemFlags)flags; }
			set { flags = (FolderFlags)value; }
		}
		
		#endregion
		
		public IDictionary<string, object> Properties
		{
			// A new wrapper is built on every read, each with its own modified flag, so two reads
			// of Properties give independent wrappers that both start out reading the folder's
			// current dictionary.
			get { return new PropertiesDictionary(this); }
		}
		
		public ulong SynchronizationFlags
		{
			// Folders do not support this member: both getter and setter throw
			// NotSupportedException, so synchronization code must not read or write it through a
			// Folder.
			get { throw new System.NotSupportedException(); }
			set { throw new System.NotSupportedException(); }
		}
	
		public ulong OldFolderId
		{
			// Throws on both get and set, same as SynchronizationFlags.
			get { throw new System.NotSupportedException(); }
			set { throw new System.NotSupportedException(); }
		}
		
		public object UniqueId
		{
			get { return uniqueId; }
			set { uniqueId = value; }
		}
		
		public object VersionId
		{
			get { return versionId; }
			set { versionId = value; }
		}
	
		/// <summary>
		/// The copy keeps this Oid and all constructor fields, sharing the uniqueId and versionId
		/// references.
		/// </summary>
		public override IRepositoryItem Copy()
		{
			return new Folder(Oid, parentFolderId, name, delimiter, path, flags, uniqueId, versionId);
		}

		/// <summary>
		/// Dictionary view over a folder's properties that defers copying until the first write.
		/// Reads go straight to backingDictionary; every write first calls Modify.
		/// </summary>
		[Serializable]
		protected class PropertiesDictionary: IDictionary<string, object>, System.Runtime.Serialization.ISerializable
		{
			private Folder folder;
			private IDictionary<string, object> backingDictionary;
			/// <summary>
			/// Per wrapper: true once this wrapper has made its own copy of the folder's
			/// dictionary, after which its writes go straight to that copy.
			/// </summary>
			private bool modified = false;
			
			/// <summary>
			/// Deserialization constructor: the entries come from the serialized data and no folder
			/// is attached, so any write through this wrapper makes Modify throw
			/// InvalidOperationException, while reads work.
			/// </summary>
			public PropertiesDictionary(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			{
				modified = false;
				folder = null;
				backingDictionary = new DeserializationDictionary(info, context);
			}
			
			/// <summary>
			/// Starts out reading the folder's current dictionary by reference, without copying it.
			/// </summary>
			public PropertiesDictionary(Folder folder)
			{
				this.folder = folder;
				this.backingDictionary = folder.properties;
				modified = false;
			}
			
			/// <summary>
			/// Copies the folder's dictionary once per wrapper and installs the copy on the folder.
			/// Example: wrappers A and B both read dictionary D0; A["x"] = 1 makes D1 = copy of D0
			/// plus x, and the folder now holds D1; B still reads D0 and sees no x until B writes,
			/// when B copies D1, so from then on B sees x too.
			/// </summary>
			private void Modify()
			{
				if (!modified)
				{
					// A wrapper built by deserialization has no folder to write back to, so
					// writing through it is refused.
					if (folder == null)
						throw new InvalidOperationException();
						
					// Copies the folder's current dictionary rather than this wrapper's backing,
					// so any changes made meanwhile through other wrappers are carried over.
					backingDictionary = new Dictionary<string, object>(folder.properties);
					folder.properties = backingDictionary;
					modified = true;
				}
			}
			
			#region IDictionary<string,object> Members
			
			/// <summary>
			/// Duplicate keys make the underlying Dictionary.Add throw, but only after Modify has
			/// already copied and installed a new dictionary, so the folder holds a copy even when
			/// the add fails.
			/// </summary>
			public void Add(string key, object value)
			{
				Modify();
				backingDictionary.Add(key, value);
			}
			
			/// <summary>
			/// Reads never call Modify, so they cost no copy and see this wrapper's current backing
			/// dictionary.
			/// </summary>
			public bool ContainsKey(string key)
			{
				return backingDictionary.ContainsKey(key);
			}

			public ICollection<string> Keys
			{
				get { return backingDictionary.Keys; }
			}
			
			/// <summary>
			/// Always copies first, even when the key is absent and nothing is removed.
			/// </summary>
			public bool Remove(string key)
			{
				Modify();
				return backingDictionary.Remove(key);
			}
			
			public bool TryGetValue(string key, out object value)
			{
				return backingDictionary.TryGetValue(key, out value);
			}
			
			public ICollection<object> Values
			{
				get { return backingDictionary.Values; }
			}
			/// <summary>
			/// The getter throws KeyNotFoundException for a missing key, as Dictionary does; the
			/// setter adds or replaces after copying.
			/// </summary>
			public object this[string key]
			{
				get { return backingDictionary[key]; }
				set
				{
					Modify();
					backingDictionary[key] = value;
				}
			}
			#endregion
			#region System.Collections.Generic.ICollection<KeyValuePair<string,object>> Members
			
			public void Add(KeyValuePair<string, object> item)
			{
				Modify();
				this.backingDictionary.Add(item);
			}
			
			/// <summary>
			/// Empties only the new copy, so wrappers that have not written yet still see the old
			/// entries.
			/// </summary>
			public void Clear()
			{
				Modify();
				this.backingDictionary.Clear();
			}
			
			public bool Contains(KeyValuePair<string, object> item)
			{
				return this.backingDictionary.Contains(item);
			}
			
			public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex)
			{
				this.backingDictionary.CopyTo(array, arrayIndex);
			}
			
			public int Count
			{
				get { return this.backingDictionary.Count; }
			}
			
			/// <summary>
			/// Reports the backing dictionary's flag; it does not show whether Modify would throw
			/// for a deserialized wrapper.
			/// </summary>
			public bool IsReadOnly
			{
				get { return this.backingDictionary.IsReadOnly; }
			}
			
			public bool Remove(KeyValuePair<string, object> item)
			{
				Modify();
				return this.backingDictionary.Remove(item);
			}
			
			/// <summary>
			/// Enumerates the dictionary this wrapper is bound to at the time of the call; after
			/// this wrapper's first write that is its own copy.
			/// </summary>
			public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
			{
				return backingDictionary.GetEnumerator();
			}
			#endregion
			#region IEnumerable Members
			
			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return backingDictionary.GetEnumerator();
			}
	
			/// <summary>
			/// Serializes the entries through Dictionary's own GetObjectData; the cast works
			/// because the backing is always a Dictionary or the Dictionary subclass below.
			/// </summary>
			public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			{
				(this.backingDictionary as Dictionary<string, object>).GetObjectData(info, context);
			}

			/// <summary>
			/// Dictionary's serialization constructor only stores the serialized data and fills in
			/// the entries later, in OnDeserialization.
			/// </summary>
			private class DeserializationDictionary : Dictionary<string, object>
			{
				public DeserializationDictionary(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
					: base(info, context)
				{
					// Calling OnDeserialization right away fills in the entries during
					// construction, so the wrapper can read them at once.
					this.OnDeserialization(null);
				}
			}
			#endregion
		}
	}
	/// <summary>
	/// Contact record: scalar details plus lists of emails, homepages, telephones, addresses, IM
	/// names, languages and category relations. All lists except the language list are exposed as
	/// read-only views and changed through the Add and Remove methods.
	/// </summary>
	public class ContactRepositoryItem : RepositoryItem, IContactRepositoryItem, IRepositoryItemWithFolder, IRepositoryItemWithAccount, ISynchronizableRepositoryItem, ICategorizableRepositoryItem
	{
		/// <summary>
		/// The initializer runs before the constructor body, which then replaces it with the
		/// caller's list, so this empty list is never kept by these constructors.
		/// </summary>
		protected List<string> languageList = new List<string>();
		
		protected ContactObjectFlags flags;
		
		protected MailClient.Contact.ContactType type;
		protected MailClient.Schedule.ScheduleClass privacyClass;

		protected MailClient.Contact.Gender gender;
		protected DateTime birthday;

		protected ContactName name;
		protected string fileAs;
		
		protected string listSubscribe;
		protected string listUnsubscribe;
		protected string listHelp;
		
		protected List<ContactEmail> emails;
		protected List<ContactHomepage> homePages;
		protected List<ContactTelephone> telephones;
		protected List<ContactAddress> addresses;
		protected List<ContactIM> instantMessengers;
		
		protected CategoryRelationList categoryRelations;

		protected string comment;

		protected string description;

		protected string organization;
		protected string title;
		
		protected System.Drawing.Image avatar;
		protected MailClient.iCalendar.Card card;

		protected string assistantsName;
		protected string assistantsPhone;
		protected string managersName;
		protected string managersPhone;

		protected string referredBy;
		protected string spouse;
		protected string children;
		protected DateTime anniversary;
		protected string hobbies;
		protected string department;

		protected DateTime created;
		protected DateTime updated;
		
		protected string profession;
		protected string office;
		protected string bankAccount;
		protected string accountId;
		
		protected ulong folderId;
		
		protected object uniqueId;
		protected object versionId;

		protected ulong synchronizationFlags;
		protected ulong oldFolderId;

		/// <summary>
		/// Stores every list by reference without copying, so a caller that keeps a list it passed
		/// in and later changes it also changes this contact; null lists are stored as given.
		/// </summary>
		public ContactRepositoryItem(ulong oid, ContactObjectFlags flags, MailClient.Contact.ContactType type, MailClient.Contact.Gender gender, DateTime birthday,
			ContactName name, string fileAs, string listSubscribe, string listUnsubscribe, string listHelp,
			List<ContactEmail> emails, List<ContactHomepage> homePages, List<ContactTelephone> telephones, List<ContactAddress> addresses, List<ContactIM> instantMessengers,
			string comment,
			string description, string organization, string title, List<string> languageList,
			System.Drawing.Image avatar, MailClient.iCalendar.Card card, string assistantsName, string assistantsPhone, string managersName, string managersPhone,
			string referredBy, string spouse, string children, DateTime anniversary, string hobbies, string department,
			DateTime created, DateTime updated, string profession, string office, string bankAccount, string accountId,
			ulong folderId, object uniqueId, object versionId, ulong synchronizationFlags, ulong oldFolderId, MailClient.Schedule.ScheduleClass privacyClass, CategoryRelationList categories)
			: base(oid)
		{
			this.flags = flags;
			
			this.type = type;

			this.gender = gender;
			this.birthday = birthday;

			this.name = name;
			this.fileAs = fileAs;
			
			this.listSubscribe = listSubscribe;
			this.listUnsubscribe = listUnsubscribe;
			this.listHelp = listHelp;
			
			// The collection getters and the Add and Remove methods below call methods on these
			// lists, so they throw if a null list was passed here.
			this.emails = emails;
			this.homePages = homePages;
			this.telephones = telephones;
			this.addresses = addresses;
			this.instantMessengers = instantMessengers;

			this.comment = comment;

			this.description = description;

			this.organization = organization;
			this.title = title;
			this.languageList = languageList;

			this.avatar = avatar;
			this.card = card;

			this.assistantsName = assistantsName;
			this.assistantsPhone = assistantsPhone;
			this.managersName = managersName;
			this.managersPhone = managersPhone;

			this.referredBy = referredBy;
			this.spouse = spouse;
			this.children = children;
			this.anniversary = anniversary;
			this.hobbies = hobbies;
			this.department = department;

			this.created = created;
			this.updated = updated;
			
			this.profession = profession;
			this.office = office;
			this.bankAccount = bankAccount;
			this.accountId = accountId;
			
			this.folderId = folderId;
			
			this.uniqueId = uniqueId;
			this.versionId = versionId;

			this.synchronizationFlags = synchronizationFlags;
			this.oldFolderId = oldFolderId;

			this.privacyClass = privacyClass;
			this.categoryRelations = categories;
		}
		
		/// <summary>
		/// Same as the full constructor with Oid 0.
		/// </summary>
		public ContactRepositoryItem(ContactObjectFlags flags, MailClient.Contact.ContactType type, MailClient.Contact.Gender gender, DateTime birthday,
			ContactName name, string fileAs, string listSubscribe, string listUnsubscribe, string listHelp,
			List<ContactEmail> emails, List<ContactHomepage> homePages, List<ContactTelephone> telephones, List<ContactAddress> addresses, List<ContactIM> instantMessengers,
			string comment,
			string description, string organization, string title, List<string> languageList,
			System.Drawing.Image avatar, MailClient.iCalendar.Card card, string assistantsName, string assistantsPhone, string managersName, string managersPhone,
			string referredBy, string spouse, string children, DateTime anniversary, string hobbies, string department,
			DateTime created, DateTime updated, string profession, string office, string bankAccount, string accountId,
			ulong folderId, object uniqueId, object versionId, ulong synchronizationFlags, ulong oldFolderId, MailClient.Schedule.ScheduleClass privacyClass, CategoryRelationList categories)
			: this(0, flags, type, gender, birthday,
			name, fileAs, listSubscribe, listUnsubscribe, listHelp,
			emails, homePages, telephones, addresses, instantMessengers,
			comment,
			description, organization, title, languageList,
			avatar, card, assistantsName, assistantsPhone, managersName, managersPhone,
			referredBy, spouse, children, anniversary, hobbies, department,
			created, updated, profession, office, bankAccount, accountId,
			folderId, uniqueId, versionId, synchronizationFlags, oldFolderId, privacyClass, categories)
		{ }
		
		#region ISynchronizableRepositoryItem Members

		public ContactObjectFlags Flags
		{
			get { return flags; }
			set { flags = value; }
		}

		/// <summary>
		/// A numeric cast both ways, as on Folder, so ContactObjectFlags bits are passed to and
		/// from ItemFlags unchanged.
		/// </summary>
		ItemFlags ISynchronizableRepositoryItem.Flags
		{
			get { return (ItemFlags)flags; }
			set { flags = (ContactObjectFlags)value; }
		}

		/// <summary>
		/// Exposes the privacyClass field under the interface's property name.
		/// </summary>
		public MailClient.Schedule.ScheduleClass Class
		{
			get { return privacyClass; }
			set { privacyClass = value; }
		}
		#endregion

		/// <summary>
		/// Type of contact
		/// </summary>
		public MailClient.Contact.ContactType Type
		{
			// Read-only: the type is fixed by the constructor.
			get { return type; }
		}

		/// <summary>
		/// Gender
		/// </summary>
		public MailClient.Contact.Gender Gender
		{
			get { return gender; }
			set { gender = value; }
		}
		
		/// <summary>
		/// Persons birthday
		/// </summary>
		public DateTime Birthday
		{
			get { return this.birthday; }
			set { this.birthday = value; }
		}
		
		/// <summary>
		/// Name of the contact
		/// </summary>
		public ContactName Name
		{
			get { return this.name; }
		}
		
		/// <summary>
		/// Name as displayed in the contact list
		/// </summary>
		public string FileAs
		{
			get { return fileAs; }
			set { fileAs = value; }
		}
		
		public string ListSubscribe
		{
			get { return listSubscribe; }
			set { listSubscribe = value; }
		}
		
		public string ListUnsubscribe
		{
			get { return listUnsubscribe; }
			set { listUnsubscribe = value; }
		}
		
		public string ListHelp
		{
			get { return listHelp; }
			set { listHelp = value; }
		}
		
		/// <summary>
		/// All emails registered for the contact
		/// </summary>
		public virtual ICollection<ContactEmail> Emails
		{
			// AsReadOnly wraps the live list without copying, so a view taken earlier shows later
			// AddEmail and RemoveEmail changes, and writing through the view throws
			// NotSupportedException.
			get { return emails.AsReadOnly(); }
		}
		
		/// <summary>
		/// All homepages registered for the contact
		/// </summary>
		public virtual ICollection<ContactHomepage> HomePages
		{
			get { return homePages.AsReadOnly(); }
		}
		
		/// <summary>
		/// All telephone numbers registered for the contact
		/// </summary>
		public virtual ICollection<ContactTelephone> Telephones
		{
			get { return telephones.AsReadOnly(); }
		}
		
		/// <summary>
		/// All addresses registered for the contact
		/// </summary>
		public virtual ICollection<ContactAddress> Addresses
		{
			get { return addresses.AsReadOnly(); }
		}
		
		/// <summary>
		/// All instant messenger names registered for the contact
		/// </summary>
		public virtual ICollection<ContactIM> InstantMessengers
		{
			get { return instantMessengers.AsReadOnly(); }
		}

		/// <summary>
		/// Additional remarks and comments about the contact
		/// </summary>
		public string Comment
		{
			get { return comment; }
			set { comment = value; }
		}
		
		/// <summary>
		/// Description of the contact
		/// </summary>
		public string Description
		{
			get { return description; }
			set { description = value; }
		}

		/// <summary>
		/// Organization that the contact is working for
		/// </summary>
		public string Organization
		{
			get { return organization; }
			set { organization = value; }
		}
		
		/// <summary>
		/// The position the contact holds in the organization
		/// </summary>
		public string Title
		{
			get { return title; }
			set { title = value; }
		}
		
		/// <summary>
		/// Unlike the other list getters, this returns the live list itself, so callers can change
		/// it directly as well as through AddLanguage and RemoveLanguage.
		/// </summary>
		public IList<string> LanguageList
		{
			get { return languageList; }
		}
		
		/// <summary>
		/// A picture connected to the contact
		/// </summary>
		public virtual System.Drawing.Image Avatar
		{
			get { return avatar; }
			set { avatar = value; }
		}
		
		public virtual MailClient.iCalendar.Card Card
		{
			get { return card; }
			set { card = value; }
		}
		
		/// <summary>
		/// Name of persons assistant
		/// </summary>
		public string AssistantsName
		{
			get { return assistantsName; }
			set { assistantsName = value; }
		}
		
		/// <summary>
		/// Phone number of persons assistant
		/// </summary>
		public string AssistantsPhone
		{
			get { return assistantsPhone; }
			set { assistantsPhone = value; }
		}
		
		/// <summary>
		/// Name of persons superior
		/// </summary>
		public string ManagersName
		{
			get { return managersName; }
			set { managersName = value; }
		}
		
		/// <summary>
		/// Phone number of persons superior
		/// </summary>
		public string ManagersPhone
		{
			get { return managersPhone; }
			set { managersPhone = value; }
		}
		
		/// <summary>
		/// Who referred the person
		/// </summary>
		public string ReferredBy
		{
			get { return referredBy; }
			set { referredBy = value; }
		}
		
		/// <summary>
		/// The persons spouse
		/// </summary>
		public string Spouse
		{
			get { return spouse; }
			set { spouse = value; }
		}
		
		/// <summary>
		/// The persons childern
		/// </summary>
		public string Children
		{
			get { return children; }
			set { children = value; }
		}
		
		/// <summary>
		/// Anniversary
		/// </summary>
		public DateTime Anniversary
		{
			get { return this.anniversary; }
			set { this.anniversary = value; }
		}
		
		/// <summary>
		/// Hobbies
		/// </summary>
		public string Hobbies
		{
			get { return hobbies; }
			set { hobbies = value; }
		}
		
		/// <summary>
		/// Department
		/// </summary>
		public string Department
		{
			get { return department; }
			set { department = value; }
		}
		
		/// <summary>
		/// Created date
		/// </summary>
		public DateTime Created
		{
			get { return this.created; }
			set { this.created = value; }
		}
		
		/// <summary>
		/// Modified date
		/// </summary>
		public DateTime Updated
		{
			get { return this.updated; }
			set { this.updated = value; }
		}
		
		/// <summary>
		/// Persons profession
		/// </summary>
		public string Profession
		{
			get { return profession; }
			set { profession = value; }
		}
		
		/// <summary>
		/// The office of the contact
		/// </summary>
		public string Office
		{
			get { return office; }
			set { office = value; }
		}
		
		/// <summary>
		/// Bank account of the contact
		/// </summary>
		public string BankAccount
		{
			get { return bankAccount; }
			set { bankAccount = value; }
		}
		
		/// <summary>
		/// Contacts customer or account ID
		/// </summary>
		public string AccountId
		{
			get { return accountId; }
			set { accountId = value; }
		}
		
		public ulong FolderId
		{
			get { return this.folderId; }
			set { this.folderId = value; }
		}
		
		public object UniqueId
		{
			get { return uniqueId; }
			set { uniqueId = value; }
		}
		
		public object VersionId
		{
			get { return versionId; }
			set { versionId = value; }
		}
		
		#region ISynchronizableRepositoryItem Members

		public ulong SynchronizationFlags
		{
			get { return this.synchronizationFlags; }
			set { this.synchronizationFlags = value; }
		}

		public ulong OldFolderId
		{
			get { return this.oldFolderId; }
			set { this.oldFolderId = value; }
		}
		
		#endregion
		
		#region ICategorizableRepositoryItem Members
		
		public virtual ICollection<CategoryRelation> CategoryRelations
		{
			// Live read-only view; changes go through AddCategoryRelation and
			// RemoveCategoryRelation.
			get { return categoryRelations.AsReadOnly(); }
		}
		
		/// <summary>
		/// Appends in order without checking for duplicates and returns the argument itself, not
		/// the stored items.
		/// </summary>
		public virtual IEnumerable<CategoryRelation> AddCategoryRelation(IEnumerable<CategoryRelation> items)
		{
			this.categoryRelations.AddRange(items);
			return items;
		}

		/// <summary>
		/// Returns true when at least one item was not found, not when removals succeeded. Example:
		/// with relations [a, b], removing [b, c] removes b, misses c and returns true; each item
		/// removes only its first equal occurrence.
		/// </summary>
		public virtual bool RemoveCategoryRelation(IEnumerable<CategoryRelation> items)
		{
			bool someDidntSucceed = false;
			foreach (CategoryRelation item in items)
				if (!this.categoryRelations.Remove(item))
					someDidntSucceed = true;
			return someDidntSucceed;
		}

		/// <summary>
		/// Fixed to Contact for every instance.
		/// </summary>
		public MailClient.Categories.CategoryParentTypes CategoryParentType
		{
			get { return MailClient.Categories.CategoryParentTypes.Contact; }
		}

		/// <summary>
		/// Sorts in place using CategoryRelation's default ordering; a null list is skipped.
		/// </summary>
		public void SortCategories()
		{
			if (this.categoryRelations != null)
				categoryRelations.Sort();
		}
		#endregion
		
		/// <summary>
		/// Adds new emails to the item
		/// </summary>
		/// <param name="items">Items to be added</param>
		public virtual IEnumerable<ContactEmail> AddEmail(IEnumerable<ContactEmail> items)
		{
			// Appends all items in order with no duplicate check and returns the same enumerable
			// that was passed in.
			this.emails.AddRange(items);
			return items;
		}
		
		/// <summary>
		/// Removes emails from the item
		/// </summary>
		/// <param name="items">Items to be removed</param>
		public virtual bool RemoveEmail(IEnumerable<ContactEmail> items)
		{
			// Returns true if any item was absent. Example: emails [a, b], removing [b, c] leaves
			// [a] and returns true; removing [a] alone returns false.
			bool someDidntSucceed = false;
			foreach (ContactEmail item in items)
				if (!this.emails.Remove(item))
					someDidntSucceed = true;
			return someDidntSucceed;
		}

		/// <summary>
		/// Adds new homepages to the item
		/// </summary>
		/// <param name="items">Items to be added</param>
		public virtual IEnumerable<ContactHomepage> AddHomepage(IEnumerable<ContactHomepage> items)
		{
			// Same rules as AddEmail, applied to homepages.
			this.homePages.AddRange(items);
			return items;
		}

		/// <summary>
		/// Removes homepages from the item
		/// </summary>
		/// <param name="items">Items to be removed</param>
		public virtual bool RemoveHomepage(IEnumerable<ContactHomepage> items)
		{
			// Same return rule as RemoveEmail: true means some homepage was not found.
			bool someDidntSucceed = false;
			foreach (ContactHomepage item in items)
				if (!this.homePages.Remove(item))
					someDidntSucceed = true;
			return someDidntSucceed;
		}

		/// <summary>
		/// Adds new telephone numbers to the item
		/// </summary>
		/// <param name="items">Items to be added</param>
		public virtual IEnumerable<ContactTelephone> AddTelephone(IEnumerable<ContactTelephone> items)
		{
			// Same rules as AddEmail, applied to telephone numbers.
			this.telephones.AddRange(items);
			return items;
		}
		
		/// <summary>
		/// Removes telephone numbers from the item
		/// </summary>
		/// <param name="items">Items to be removed</param>
		public virtual bool RemoveTelephone(IEnumerable<ContactTelephone> items)
		{
			// Same return rule as RemoveEmail: true means some number was not found.
			bool someDidntSucceed = false;
			foreach (ContactTelephone item in items)
				if (!this.telephones.Remove(item))
					someDidntSucceed = true;
			return someDidntSucceed;
		}

		/// <summary>
		/// Adds new addresses to the item
		/// </summary>
		/// <param name="items">Items to be added</param>
		public virtual IEnumerable<ContactAddress> AddAddress(IEnumerable<ContactAddress> items)
		{
			// Same rules as AddEmail, applied to addresses.
			this.addresses.AddRange(items);
			return items;
		}
		
		/// <summary>
		/// Removes addresses from the item
		/// </summary>
		/// <param name="items">Items to be removed</param>
		public virtual bool RemoveAddress(IEnumerable<ContactAddress> items)
		{
			// Same return rule as RemoveEmail: true means some address was not found.
			bool someDidntSucceed = false;
			foreach (ContactAddress item in items)
				if (!this.addresses.Remove(item))
					someDidntSucceed = true;
			return someDidntSucceed;
		}

		/// <summary>
		/// Adds new ims to the item
		/// </summary>
		/// <param name="items">Items to be added</param>
		public virtual IEnumerable<ContactIM> AddIM(IEnumerable<ContactIM> items)
		{
			// Same rules as AddEmail, applied to IM names.
			this.instantMessengers.AddRange(items);
			return items;
		}

		/// <summary>
		/// Removes ims from the item
		/// </summary>
		/// <param name="items">Items to be removed</param>
		public virtual bool RemoveIM(IEnumerable<ContactIM> items)
		{
			// Same return rule as RemoveEmail: true means some entry was not found.
			bool someDidntSucceed = false;
			foreach (ContactIM item in items)
				if (!this.instantMessengers.Remove(item))
					someDidntSucceed = true;
			return someDidntSucceed;
		}
		
		/// <summary>
		/// Adds without a duplicate check, so the same language can appear twice.
		/// </summary>
		public virtual void AddLanguage(string language)
		{
			this.languageList.Add(language);
		}

		/// <summary>
		/// Unlike the batch removals, returns true when the language was found and removed; only
		/// the first equal entry is removed.
		/// </summary>
		public virtual bool RemoveLanguage(string language)
		{
			return this.languageList.Remove(language);
		}

		/// <summary>
		/// Builds a contact with Oid 0 whose child entries are new objects, also with 0 as their
		/// first constructor argument, and whose name, language list and avatar are new instances.
		/// Strings, dates, folder id, flags, privacy class and the unique and version id references
		/// are carried over as they are.
		/// </summary>
		public override IRepositoryItem Copy()
		{
			// Each copy list is presized to the source count, since it receives exactly one entry
			// per source item.
			List<ContactEmail> emailsCopy = new List<ContactEmail>(emails.Count);
			List<ContactHomepage> homepageCopy = new List<ContactHomepage>(homePages.Count);
			List<ContactTelephone> telephoneCopy = new List<ContactTelephone>(telephones.Count);
			List<ContactAddress> addressCopy = new List<ContactAddress>(addresses.Count);
			List<ContactIM> imCopy = new List<ContactIM>(instantMessengers.Count);
			CategoryRelationList categoryRelationsCopy = new CategoryRelationList(categoryRelations.Count);
			
			// Every child is rebuilt from its source through its copying constructor, so changing
			// a child of the copy does not change the matching child of this contact.
			foreach (ContactEmail email in emails)
			{
				emailsCopy.Add(new ContactEmail(0, email));
			}
			foreach (ContactHomepage homepage in homePages)
			{
				homepageCopy.Add(new ContactHomepage(0, homepage));
			}
			foreach (ContactTelephone telephone in telephones)
			{
				telephoneCopy.Add(new ContactTelephone(0, telephone));
			}
			foreach (ContactAddress address in addresses)
			{
				addressCopy.Add(new ContactAddress(0, address));
			}
			foreach (ContactIM im in instantMessengers)
			{
				imCopy.Add(new ContactIM(0, im));
			}
			foreach (CategoryRelation relation in categoryRelations)
			{
				categoryRelationsCopy.Add(new CategoryRelation(0, relation));
			}
			
			// The first argument 0 gives the copy a new Oid of 0 while folderId,
			// synchronizationFlags and oldFolderId stay the same as this contact's.
			return new ContactRepositoryItem(0, this.flags, this.type, this.gender, this.birthday,
				new ContactName(this.name), this.fileAs, this.listSubscribe, this.listUnsubscribe, this.listHelp,
				emailsCopy, homepageCopy, telephoneCopy, addressCopy, imCopy,
				this.comment, this.description, this.organization, this.title, new List<string>(this.languageList),
				this.avatar == null ? null : this.avatar.Clone() as System.Drawing.Image, null, this.assistantsName, this.assistantsPhone, this.managersName, this.managersPhone,
				this.referredBy, this.spouse, this.children, this.anniversary, this.hobbies, this.department,
				this.created, this.updated, this.profession, this.office, this.bankAccount, this.accountId,
				this.folderId, this.uniqueId, this.versionId, this.synchronizationFlags, this.oldFolderId, this.privacyClass, categoryRelationsCopy);
		}

		/// <summary>
		/// A plain stored value; neither constructor sets it and Copy does not pass it on, so new
		/// and copied contacts start with 0.
		/// </summary>
		public ulong MoveFolderId
		{
			get { return this.moveFolderId; }
			set { this.moveFolderId = value; }
		}
		/// <summary>
		/// Declared after its property; field order has no effect on behaviour here.
		/// </summary>
		private ulong moveFolderId;
	}
}
