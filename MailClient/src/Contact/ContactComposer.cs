/*
 * Holds an editable contact as fields that the property setters check and change, filled by one of
 * three constructors: from explicit values, from a parsed vCard, or as a blank contact of a given
 * type. The constructors wrap each incoming list item in a new object of this assembly's own types
 * (ContactEmail, ContactAddress and so on), so the lists it exposes belong to this instance, and
 * every list field is non-null after any constructor. String properties reject null on set. The
 * vCard form is kept as a clone in the card field; GetCard and Card clone it again and hand it to
 * ContactConvert.UpdateCardFromContact to write the current values, while OriginalCard creates and
 * stores a fresh card with a UID when none exists.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using MailClient.Contact;
using MailClient.iCalendar;
using MailClient.Collections.Generic;
using MailClient.Attachments;
using MailClient.Schedule;
using MailClient.Categories;

namespace MailClient.Contact {
	/// <summary>
	/// Composer for <see cref="IContact"/>.
	/// </summary>
	public sealed class ContactComposer : IContact, IAttachmentsItem, ICategoriesItem {
		/// <summary>
		/// Readonly: the contact type is fixed by the constructor, and Type has no setter.
		/// </summary>
		private readonly ContactType type;
		private Gender gender;
		/// <summary>
		/// Left at default(DateTime), which is DateTime.MinValue, by the ContactType constructor;
		/// the other constructors take it as given.
		/// </summary>
		private DateTime birthday;
		/// <summary>
		/// Always a ContactName built by the constructors; Name exposes it without a setter, so
		/// name edits go through that object itself.
		/// </summary>
		private readonly ContactName name;

		private string fileAs;
		private string listSubscribe;
		private string listUnsubscribe;
		private string listHelp;
		/// <summary>
		/// The list fields from here down are readonly and set by every constructor, so they are
		/// never null; the getters hand out these same lists, so callers add and remove items in
		/// place.
		/// </summary>
		private readonly List<IContactEmail> emails;
		private readonly List<IContactHomepage> homePages;
		private readonly List<IContactTelephone> telephones;
		private readonly List<IContactAddress> addresses;
		private readonly List<IContactIM> instantMessengers;
		private string comment;
		private string description;
		private string organization;
		private string title;
		private readonly List<string> languageList;
		/// <summary>
		/// Stored by reference wherever it is set; the ContactType constructor leaves it null.
		/// </summary>
		private Image avatar;

		/// <summary>
		/// Base vCard for GetCard. It is a clone of the card given to the vCard constructor, stays
		/// null after the other constructors, and is filled lazily by OriginalCard.
		/// </summary>
		private Card card;

		private readonly List<IAttachment> attachments;

		/// <summary>
		/// Created on first read of Categories and reused after that.
		/// </summary>
		ItemCategoryCollection categories = null;
		private readonly List<ICategoryRelation> categoryRelations;

		private string assistantsName;
		private string assistantsPhone;
		private string managersName;
		private string managersPhone;
		private string referredBy;
		private string spouse;
		private string children;
		private DateTime anniversary;
		private string hobbies;
		private string department;
		/// <summary>
		/// The ContactType constructor sets created and updated to the same UTC instant; the other
		/// constructors copy them as given, and nothing in this class advances updated when fields
		/// change.
		/// </summary>
		private DateTime created;
		private DateTime updated;
		private string profession;
		private string office;
		private string bankAccount;
		private ScheduleClass privacyClass;

		/// <summary>
		/// Constructs a new <see cref="ContactComposer"/> object using the specified contact values.
		/// </summary>
		/// <param name="type">Contact type.</param>
		/// <param name="gender">Gender.</param>
		/// <param name="birthday">Contact's birthday.</param>
		/// <param name="name">Contact's name.</param>
		/// <param name="fileAs">File name as.</param>
		/// <param name="listSubscribe">List subscribe link.</param>
		/// <param name="listUnsubscribe">List unsubscribe link.</param>
		/// <param name="listHelp">List help link.</param>
		/// <param name="emails">Contact's emails.</param>
		/// <param name="homePages">Contact's home pages.</param>
		/// <param name="telephones">Contact's telephones.</param>
		/// <param name="addresses">Contact's addresses.</param>
		/// <param name="instantMessengers">Contact's instant messengers.</param>
		/// <param name="comment">Comment.</param>
		/// <param name="description">Description.</param>
		/// <param name="organization">Organization.</param>
		/// <param name="title">Title.</param>
		/// <param name="languageList">Language list.</param>
		/// <param name="attachments">Contact's attachments.</param>
		/// <param name="avatar">Contact's avatar.</param>
		/// <param name="assistantsName">Assistant's name.</param>
		/// <param name="assistantsPhone">Assistant's phone.</param>
		/// <param name="managersName">Manager's name.</param>
		/// <param name="managersPhone">Manager's phone.</param>
		/// <param name="referredBy">Referred by.</param>
		/// <param name="spouse">Spouse.</param>
		/// <param name="children">Children.</param>
		/// <param name="anniversary">Contact's anniversary.</param>
		/// <param name="hobbies">Hobbies.</param>
		/// <param name="department">Department.</param>
		/// <param name="created">Created date-time stamp.</param>
		/// <param name="updated">Updated date-time stamp.</param>
		/// <param name="profession">Profession.</param>
		/// <param name="office">Office.</param>
		/// <param name="bankAccount">Bank account.</param>
		/// <param name="privacyClass">Privacy class.</param>
		/// <param name="categoryRelations">Contact's categories.</param>
		/// <exception cref="ArgumentNullException"><paramref name="name"/> or <paramref name="fileAs"/> or <paramref name="listSubscribe"/> or <paramref name="listUnsubscribe"/> or <paramref name="listHelp"/> or <paramref name="comment"/> or <paramref name="description"/> or <paramref name="organization"/> or <paramref name="title"/> or <paramref name="assistantsName"/> or <paramref name="assistantsPhone"/> or <paramref name="managersName"/> or <paramref name="managersPhone"/> or <paramref name="referredBy"/> or <paramref name="spouse"/> or <paramref name="children"/> or <paramref name="hobbies"/> or <paramref name="department"/> or <paramref name="profession"/> or <paramref name="office"/> or <paramref name="bankAccount"/> is <see langword="null"/>.
		/// </exception>
		public ContactComposer(ContactType type, Gender gender, DateTime birthday, IContactName name, string fileAs, string listSubscribe, string listUnsubscribe, string listHelp, ICollection<IContactEmail> emails, ICollection<IContactHomepage> homePages, ICollection<IContactTelephone> telephones, ICollection<IContactAddress> addresses, ICollection<IContactIM> instantMessengers, string comment, string description, string organization, string title, ICollection<string> languageList, ICollection<IAttachment> attachments, Image avatar, string assistantsName, string assistantsPhone, string managersName, string managersPhone, string referredBy, string spouse, string children, DateTime anniversary, string hobbies, string department, DateTime created, DateTime updated, string profession, string office, string bankAccount, ScheduleClass privacyClass, ICollection<ICategoryRelation> categoryRelations) {
			// Every string argument is checked before any field is assigned, so a null throws
			// ArgumentNullException before the object holds any values; type, dates, avatar,
			// privacyClass and the collection arguments are not checked.
			if (name == null) { throw new ArgumentNullException("name"); }
			if (fileAs == null) { throw new ArgumentNullException("fileAs"); }
			if (listSubscribe == null) { throw new ArgumentNullException("listSubscribe"); }
			if (listUnsubscribe == null) { throw new ArgumentNullException("listUnsubscribe"); }
			if (listHelp == null) { throw new ArgumentNullException("listHelp"); }
			if (comment == null) { throw new ArgumentNullException("comment"); }
			if (description == null) { throw new ArgumentNullException("description"); }
			if (organization == null) { throw new ArgumentNullException("organization"); }
			if (title == null) { throw new ArgumentNullException("title"); }
			if (assistantsName == null) { throw new ArgumentNullException("assistantsName"); }
			if (assistantsPhone == null) { throw new ArgumentNullException("assistantsPhone"); }
			if (managersName == null) { throw new ArgumentNullException("managersName"); }
			if (managersPhone == null) { throw new ArgumentNullException("managersPhone"); }
			if (referredBy == null) { throw new ArgumentNullException("referredBy"); }
			if (spouse == null) { throw new ArgumentNullException("spouse"); }
			if (children == null) { throw new ArgumentNullException("children"); }
			if (hobbies == null) { throw new ArgumentNullException("hobbies"); }
			if (department == null) { throw new ArgumentNullException("department"); }
			if (profession == null) { throw new ArgumentNullException("profession"); }
			if (office == null) { throw new ArgumentNullException("office"); }
			if (bankAccount == null) { throw new ArgumentNullException("bankAccount"); }
			this.type = type;
			this.gender = gender;
			this.birthday = birthday;
			// Builds a new ContactName from the argument instead of keeping the caller's object.
			this.name = new ContactName(name);
			this.fileAs = fileAs;
			this.listSubscribe = listSubscribe;
			this.listUnsubscribe = listUnsubscribe;
			this.listHelp = listHelp;

			// Each collection argument is optional: null gives an empty list, otherwise every item
			// is wrapped in a new ContactEmail (and likewise for the lists below) built from it,
			// with the list pre-sized to the source count.
			if (emails != null) {
				this.emails = new List<IContactEmail>(emails.Count);
				foreach (IContactEmail email in emails) {
					this.emails.Add(new ContactEmail(email));
				}
			}
			else {
				this.emails = new List<IContactEmail>();
			}

			if (homePages != null) {
				this.homePages = new List<IContactHomepage>(homePages.Count);
				foreach (IContactHomepage homePage in homePages) {
					this.homePages.Add(new ContactHomepage(homePage));
				}
			}
			else {
				this.homePages = new List<IContactHomepage>();
			}

			if (telephones != null) {
				this.telephones = new List<IContactTelephone>(telephones.Count);
				foreach (IContactTelephone telephone in telephones) {
					this.telephones.Add(new ContactTelephone(telephone));
				}
			}
			else {
				this.telephones = new List<IContactTelephone>();
			}

			if (addresses != null) {
				this.addresses = new List<IContactAddress>(addresses.Count);
				foreach (IContactAddress address in addresses) {
					this.addresses.Add(new ContactAddress(address));
				}
			}
			else {
				this.addresses = new List<IContactAddress>();
			}

			if (instantMessengers != null) {
				this.instantMessengers = new List<IContactIM>(instantMessengers.Count);
				foreach (IContactIM instantMessenger in instantMessengers) {
					this.instantMessengers.Add(new ContactIM(instantMessenger));
				}
			}
			else {
				this.instantMessengers = new List<IContactIM>();
			}

			this.comment = comment;
			this.description = description;
			this.organization = organization;
			this.title = title;
			if (languageList != null) {
				// Strings are immutable, so copying the list of language entries is enough to
				// detach it from the caller's collection.
				this.languageList = new List<string>(languageList);
			}
			else {
				this.languageList = new List<string>();
			}

			this.avatar = avatar;

			if (attachments != null) {
				this.attachments = new List<IAttachment>(attachments.Count);
				foreach (IAttachment attachment in attachments) {
					// Attachments become AttachmentComposer objects built from each source
					// attachment.
					this.attachments.Add(new AttachmentComposer(attachment));
				}
			}
			else {
				this.attachments = new List<IAttachment>();
			}

			if (categoryRelations != null) {
				this.categoryRelations = new List<ICategoryRelation>(categoryRelations.Count);
				foreach (ICategoryRelation categoryRelation in categoryRelations) {
					// Category relations are wrapped the same way; the categories collection
					// itself is not built here.
					this.categoryRelations.Add(new CategoryRelation(categoryRelation));
				}
			}
			else {
				this.categoryRelations = new List<ICategoryRelation>();
			}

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
			this.privacyClass = privacyClass;
		}

		/// <summary>
		/// Constructs a new <see cref="ContactComposer"/> object from a Vcard.
		/// </summary>
		/// <param name="card">Vcard containing contact values.</param>
		public ContactComposer(MailClient.iCalendar.Card card) {
			// Converts the vCard to an IContact first; every field below is read from that result,
			// not from the card.
			IContact contact = ContactConvert.ToContact(card);

			// Keeps a clone, so later changes to the caller's card do not reach GetCard, and
			// GetCard's own writes never reach the caller's card.
			this.card = (Card)card.Clone();

			this.type = contact.Type;
			this.gender = contact.Gender;
			this.birthday = contact.Birthday;
			this.name = new ContactName(contact.Name);
			this.fileAs = contact.FileAs;
			this.listSubscribe = contact.ListSubscribe;
			this.listUnsubscribe = contact.ListUnsubscribe;
			this.listHelp = contact.ListHelp;
			// The lists are pre-sized from the converted contact's counts before they are filled.
			this.emails = new List<IContactEmail>(contact.Emails.Count);
			this.homePages = new List<IContactHomepage>(contact.URIs.Count);
			this.telephones = new List<IContactTelephone>(contact.Telephones.Count);
			this.addresses = new List<IContactAddress>(contact.Addresses.Count);
			this.instantMessengers = new List<IContactIM>(contact.InstantMessengers.Count);

			// The foreach variable types are concrete classes, so each element returned by
			// ToContact must be a ContactEmail (a ContactHomepage, ContactTelephone,
			// ContactAddress or ContactIM below), or the implicit cast throws
			// InvalidCastException.
			foreach (ContactEmail email in contact.Emails) {
				this.emails.Add(new ContactEmail(email));
			}

			foreach (ContactHomepage homePage in contact.URIs) {
				this.homePages.Add(new ContactHomepage(homePage));
			}

			foreach (ContactTelephone telephone in contact.Telephones) {
				this.telephones.Add(new ContactTelephone(telephone));
			}

			foreach (ContactAddress address in contact.Addresses) {
				this.addresses.Add(new ContactAddress(address));
			}

			foreach (ContactIM im in contact.InstantMessengers) {
				this.instantMessengers.Add(new ContactIM(im));
			}

			// String values are taken as ToContact returns them, without the null checks the value
			// constructor applies.
			this.comment = contact.Comment;
			this.description = contact.Description;
			this.organization = contact.Organization;
			this.title = contact.Title;
			// A new list is made, so edits through LanguageList never touch the converted
			// contact's collection.
			this.languageList = new List<string>(contact.LanguageList);
			this.avatar = contact.Avatar;
			this.attachments = new List<IAttachment>(contact.Attachments.Count);

			// The same cast rule holds here: each attachment must be an AttachmentComposer.
			foreach (AttachmentComposer attachment in contact.Attachments) {
				this.attachments.Add(new AttachmentComposer(attachment));
			}

			this.categoryRelations = new List<ICategoryRelation>(contact.CategoryRelations.Count);
			foreach (ICategoryRelation categoryRelation in contact.CategoryRelations) {
				this.categoryRelations.Add(new CategoryRelation(categoryRelation));
			}

			this.assistantsName = contact.AssistantsName;
			this.assistantsPhone = contact.AssistantsPhone;
			this.managersName = contact.ManagersName;
			this.managersPhone = contact.ManagersPhone;
			this.referredBy = contact.ReferredBy;
			this.spouse = contact.Spouse;
			this.children = contact.Children;
			this.anniversary = contact.Anniversary;
			this.hobbies = contact.Hobbies;
			this.department = contact.Department;
			this.created = contact.Created;
			this.updated = contact.Updated;
			this.profession = contact.Profession;
			this.office = contact.Office;
			this.bankAccount = contact.BankAccount;
			// The privacy class is rebuilt through ScheduleClass's constructor from the converted
			// value rather than assigned directly.
			this.privacyClass = new ScheduleClass(contact.PrivacyClass);
		}

		/// <summary>
		/// Constructs a new <see cref="ContactComposer"/> object of the specified contact type.
		/// </summary>
		/// <param name="type">Contact type.</param>
		public ContactComposer(ContactType type) {
			// created is read once and copied to updated, so both hold the identical instant
			// rather than two nearby clock readings.
			created = DateTime.UtcNow;
			updated = created;

			this.type = type;
			// Blank defaults: Gender.Male, empty strings for every text field, empty lists, no
			// avatar, no card and ScheduleClass.None; birthday and anniversary stay
			// DateTime.MinValue.
			this.gender = Gender.Male;
			this.name = new ContactName();
			this.fileAs = string.Empty;
			this.listSubscribe = string.Empty;
			this.listUnsubscribe = string.Empty;
			this.listHelp = string.Empty;
			this.emails = new List<IContactEmail>();
			this.homePages = new List<IContactHomepage>();
			this.telephones = new List<IContactTelephone>();
			this.addresses = new List<IContactAddress>();
			this.instantMessengers = new List<IContactIM>();
			this.comment = string.Empty;
			this.description = string.Empty;
			this.organization = string.Empty;
			this.title = string.Empty;
			this.languageList = new List<string>();
			this.attachments = new List<IAttachment>();
			this.categoryRelations = new List<ICategoryRelation>();
			this.assistantsName = string.Empty;
			this.assistantsPhone = string.Empty;
			this.managersName = string.Empty;
			this.managersPhone = string.Empty;
			this.referredBy = string.Empty;
			this.spouse = string.Empty;
			this.children = string.Empty;
			this.hobbies = string.Empty;
			this.department = string.Empty;
			this.profession = string.Empty;
			this.office = string.Empty;
			this.bankAccount = string.Empty;
			this.privacyClass = ScheduleClass.None;
		}

		#region Contact properties
		///<inheritdoc />
		public ContactType Type {
			get { return this.type; }
		}

		///<inheritdoc />
		public Gender Gender {
			get { return this.gender; }
			set { this.gender = value; }
		}

		///<inheritdoc />
		public DateTime Birthday {
			get { return this.birthday; }
			set { this.birthday = value; }
		}

		///<inheritdoc />
		public IContactName Name {
			get { return this.name; }
		}

		///<inheritdoc />
		public string FileAs {
			get { return this.fileAs; }
			// Like every string setter in this class, this one rejects null, which keeps the
			// non-null strings set up by the value and ContactType constructors; empty strings are
			// allowed.
			set {
				if (value == null){
					throw new ArgumentNullException("value");
				}
				this.fileAs = value;
			}
		}

		///<inheritdoc />
		public string ListSubscribe {
			get { return this.listSubscribe; }
			set {
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				this.listSubscribe = value;
			}
		}

		///<inheritdoc />
		public string ListUnsubscribe {
			get { return this.listUnsubscribe; }
			set {
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				this.listUnsubscribe = value;
			}
		}

		///<inheritdoc />
		public string ListHelp {
			get { return this.listHelp; }
			set {
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				this.listHelp = value;
			}
		}

		///<inheritdoc />
		public ICollection<IContactEmail> Emails {
			// Returns the internal list, not a copy, so changes made through it change this
			// contact.
			get { return this.emails; }
		}

		///<inheritdoc />
		public ICollection<IContactHomepage> URIs {
			get { return this.homePages; }
		}

		///<inheritdoc />
		public IEnumerable<IContactHomepage> HomePageURLs {
			get {
				// Filters URIs lazily by the group prefix of each Purpose; a Purpose of "URL_HOME"
				// is cut to "URL" and so falls in this group.
				return this.GetUrlsByGroup("URL");
			}
		}

		///<inheritdoc />
		public IEnumerable<IContactHomepage> FreeBusyURIs {
			get {
				// Matches Purpose values whose part before the last underscore is FBURL in any
				// letter case, such as "fburl_work".
				return this.GetUrlsByGroup("FBURL");
			}
		}

		///<inheritdoc />
		public IEnumerable<IContactHomepage> CalendarRequestURIs {
			get {
				return this.GetUrlsByGroup("CALADRURI");
			}
		}

		///<inheritdoc />
		public IEnumerable<IContactHomepage> CalendarURIs {
			get {
				return this.GetUrlsByGroup("CALURI");
			}
		}

		///<inheritdoc />
		public ICollection<IContactTelephone> Telephones {
			get { return this.telephones; }
		}

		///<inheritdoc />
		public ICollection<IContactAddress> Addresses {
			get { return this.addresses; }
		}

		///<inheritdoc />
		public ICollection<IContactIM> InstantMessengers {
			get { return this.instantMessengers; }
		}

		///<inheritdoc />
		public string Comment {
			get { return this.comment; }
			set {
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				this.comment = value;
			}
		}

		///<inheritdoc />
		public string Description {
			get { return this.description; }
			set {
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				this.description = value;
			}
		}

		///<inheritdoc />
		public string Organization {
			get { return this.organization; }
			set {
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				this.organization = value;
			}
		}

		///<inheritdoc />
		public string Title {
			get { return this.title; }
			set {
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				this.title = value;
			}
		}

		///<inheritdoc />
		public ICollection<string> LanguageList {
			get { return this.languageList; }
		}

		///<inheritdoc />
		public Image Avatar {
			// Getter and setter pass the Image reference through; no copy is made and nothing here
			// disposes it.
			get { return this.avatar; }
			set { this.avatar = value; }
		}

		///<inheritdoc />
		public string Caption {
			get {
				// Fallback order: FileAs, then the name's DisplayName, then Organization, each
				// trimmed, then the primary email's Name, then a fixed placeholder. Each test is
				// for null or empty before trimming, so a value of only spaces is chosen and
				// yields an empty caption.
				if (!string.IsNullOrEmpty(this.FileAs)) {
					return this.FileAs.Trim();
				}

				if (!string.IsNullOrEmpty(this.Name.DisplayName)) {
					return this.Name.DisplayName.Trim();
				}

				if (!string.IsNullOrEmpty(this.Organization)) {
					return this.Organization.Trim();
				}

				// Only an email whose Purpose is exactly PRIMARY counts; with no such email the
				// placeholder is returned even when other emails exist.
				IContactEmail primaryEmail = this.PrimaryEmail;
				if (primaryEmail != null) {
					return primaryEmail.Email.Name;
				}

				return "-Unnamed Contact-";
			}
		}

		///<inheritdoc />
		public IContactEmail PrimaryEmail {
			get {
				foreach (IContactEmail email in this.Emails) {
					// The string comparison is ordinal and case-sensitive, and the first matching
					// email wins when several are marked PRIMARY.
					if (email.Purpose == "PRIMARY") {
						return email;
					}
				}
				return null;
			}
		}

		///<inheritdoc />
		public Card OriginalCard {
			get {
				// Reading this property has a side effect: the first read on a contact without a
				// card stores a new card with a fresh UID, and later GetCard calls build on that
				// card and keep its UID.
				if (this.card == null) {
					this.card = new Card();
					this.card.CreateUid();
				}

				return this.card;
			}
		}

		///<inheritdoc />
		public Card Card {
			// Each read builds a new card for version 4.0 through GetCard.
			get { return this.GetCard(new Version(4, 0)); }
		}

		///<inheritdoc />
		public Card GetCard(Version version) {
			Card currentCard;

			if (this.card != null) {
				// Works on a clone, so the converter's updates never change the stored base card
				// and repeated calls start from the same base.
				currentCard = (Card)this.card.Clone();
			}
			else {
				currentCard = null;
			}

			// currentCard is passed by ref, so the converter can replace it, including when it is
			// null because no base card exists yet.
			ContactConvert.UpdateCardFromContact(ref currentCard, this, version);
			return currentCard;
		}

		///<inheritdoc />
		public string AssistantsName {
			get { return this.assistantsName; }
			set {
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				this.assistantsName = value;
			}
		}

		///<inheritdoc />
		public string AssistantsPhone {
			get { return this.assistantsPhone; }
			set {
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				this.assistantsPhone = value;
			}
		}

		///<inheritdoc />
		public string ManagersName {
			get { return this.managersName; }
			set {
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				this.managersName = value;
			}
		}

		///<inheritdoc />
		public string ManagersPhone {
			get { return this.managersPhone; }
			set {
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				this.managersPhone = value;
			}
		}

		///<inheritdoc />
		public string ReferredBy {
			get { return this.referredBy; }
			set {
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				this.referredBy = value;
			}
		}

		///<inheritdoc />
		public string Spouse {
			get { return this.spouse; }
			set {
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				this.spouse = value;
			}
		}

		///<inheritdoc />
		public string Children {
			get { return this.children; }
			set {
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				this.children = value;
			}
		}

		///<inheritdoc />
		public DateTime Anniversary {
			get { return this.anniversary; }
			set { this.anniversary = value; }
		}

		///<inheritdoc />
		public string Hobbies {
			get { return this.hobbies; }
			set {
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				this.hobbies = value;
			}
		}

		///<inheritdoc />
		public string Department {
			get { return this.department; }
			set {
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				this.department = value;
			}
		}

		///<inheritdoc />
		public DateTime Created {
			get { return this.created; }
			set { this.created = value; }
		}

		///<inheritdoc />
		public DateTime Updated {
			get { return this.updated; }
			set { this.updated = value; }
		}

		///<inheritdoc />
		public string Profession {
			get { return this.profession; }
			set {
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				this.profession = value;
			}
		}

		///<inheritdoc />
		public string Office {
			get { return this.office; }
			set {
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				this.office = value;
			}
		}

		///<inheritdoc />
		public string BankAccount {
			get { return this.bankAccount; }
			set {
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				this.bankAccount = value;
			}
		}
		#endregion

		#region IAttachmentItem Members

		/// <inheritdoc />
		public bool HasAttachments {
			get {
				// True when at least one attachment is present in the list that every constructor
				// sets.
				if (this.attachments != null && this.attachments.Count != 0) {
					return true;
				}
				return false;
			}
		}

		#endregion

		#region IConnectableItem Members

		/// <summary>
		/// Privacy class associated with jcard/contact. For more information on privacy classes, see http://tools.ietf.org/html/rfc5545#section-3.8.1.3
		/// </summary>
		public ScheduleClass PrivacyClass {
			get { return this.privacyClass; }
			set { this.privacyClass = value; }
		}

		#endregion
		#region ICategoriesItem Members

		/// <summary>
		/// The type of item that these categories belong to. 
		/// </summary>
		public CategoryParentTypes CategoryParentType {
			// Constant for every instance, whatever the contact type.
			get { return CategoryParentTypes.Contact; }
		}

		/// <summary>
		/// The collection of categories for this item.
		/// </summary>
		public ItemCategoryCollection Categories {
			get {
				// Created once and reused; the collection receives this contact when it is built.
				if (this.categories == null) {
					this.categories = new ItemCategoryCollection(this);
				}
				return this.categories;
			}
		}

		/// <summary>
		/// The collection of relations between this item and its categories.
		/// </summary>
		public ICollection<ICategoryRelation> CategoryRelations {
			// Internal list of relations filled by the constructors; it is separate from the
			// lazily built Categories collection above.
			get { return this.categoryRelations; }
		}

		#endregion

		#region IAttachmentsItem Members
		/// <summary>
		/// The list of attachments to this item.
		/// </summary>
		public ICollection<IAttachment> Attachments {
			// Internal list filled by the constructors with AttachmentComposer objects;
			// HasAttachments reads the same list.
			get { return this.attachments; }
		}

		#endregion

		/// <summary>
		/// Gets an enumerator of <see cref="IContactHomepage"/> as defined by the <see paramref="group"/> parameter.
		/// </summary>
		/// <param name="group">Group to filter. VCard 4.0 also specifies an X-property with a group. This is used to group together the individual URI parameters.</param>
		/// <returns>Enumerator for accessing the collection of <see cref="IContactHomepage"/> filtered by <paramref name="group"/>.</returns>
		private IEnumerable<IContactHomepage> GetUrlsByGroup(string group){
			// An iterator: nothing runs until enumeration, and each enumeration reads the current
			// URIs list, so adding or removing a homepage while enumerating throws
			// InvalidOperationException from the List enumerator.
			foreach (IContactHomepage homepage in this.URIs) {
				// The group is compared case-insensitively; a Purpose with no underscore must
				// equal the group as a whole.
				if (GetGroupFromPurpose(homepage.Purpose).Equals(group, StringComparison.InvariantCultureIgnoreCase)) {
					yield return homepage;
				}
				else {
					continue;
				}
			}
		}

		/// <summary>
		/// Cuts the Purpose at its last underscore: "CALURI_WORK_2" gives "CALURI_WORK",
		/// "FBURL_WORK" gives "FBURL", and "URL" comes back unchanged. purpose must not be null,
		/// since LastIndexOf is called on it.
		/// </summary>
		private static string GetGroupFromPurpose(string purpose) {
			int index = purpose.LastIndexOf('_');
			if (index != -1) {
				purpose = purpose.Substring(0, index);
			}
			return purpose;
		}
	}
}
