/*
 * Presents one stored contact record as an editable object. Most scalar properties read and write
 * straight through to a repository data object, and each setter brackets its change with
 * BeginUpdate, UpdateField and EndUpdate. Emails, telephones, addresses, instant messengers,
 * homepages, attachments and categories are exposed through collection objects that are created on
 * first use. Edits to those entries come back through the Modify, Add and Remove overrides. These
 * stamp the Updated time and then route each change to the contact repository or the data object,
 * chosen by the runtime type of the changed entry. Purpose-keyed helpers such as WorkPhone or
 * Email1Address map fixed purpose strings onto those collections, and GetKeyFromObject turns a
 * sort field into a comparable key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;

using MailClient.Mail;

using MailClient.Storage.Data;
using MailClient.Storage.Query;

using MailClient.Contact;
using MailClient.Schedule;
using MailClient.Schedule.Freebusy;
using MailClient.IM;

using MailClient.Accounts;
using PrivacyClass = MailClient.Schedule.ScheduleClass;

using MailClient.iCalendar;
using MailClient.Attachments;
using MailClient.Categories;
using MailClient.Collections;

namespace MailClient.Storage.Application.Contact
{
    using Attachment;
    using Categories;

    /// <summary>
    /// The inherited dataObject holds the stored record, and almost every property reads it on
    /// demand. Replacing it through DataObject therefore changes what all of those getters return.
    /// </summary>
    public class ContactItem
        : Item<ContactItem, IContactRepositoryItem>,
        IContact, IAttachmentsItem, ICategoriesItem
    {
        /// <summary>
        /// Built from this item in each constructor and returned as is by Name.
        /// </summary>
        protected ContactName name;
        /// <summary>
        /// The entry collections below stay null until their property getter is first read. Remove
        /// checks each one for null before notifying it, so a collection that was never created is
        /// skipped.
        /// </summary>
        protected ContactEmailCollection emails;
        protected ContactHomepageCollection homepages;
        protected ContactTelephoneCollection telephones;
        protected ContactAddressCollection addresses;
        protected ContactIMCollection instantMessengers;
        /// <summary>
        /// A bindable view over dataObject.LanguageList. Its CollectionChanged handler records the
        /// language list as a changed field, so edits made through LanguageList enter the update
        /// calls like any other setter.
        /// </summary>
        protected BindableList<string> languageList;

        /// <summary>
        /// Created by the Attachments getter. The attachment branches of Add and Remove read that
        /// getter first, so this field is non-null before they use it.
        /// </summary>
        protected AttachmentItemCollection<ContactItem, IContactRepositoryItem> attachments;
        protected ItemCategoryRelationsCollection<ContactItem, IContactRepositoryItem> categoryRelations;
        /// <summary>
        /// Created lazily by the Categories getter.
        /// </summary>
        protected ItemCategoryCollection categories;

        /// <summary>
        /// Held by both the Avatar getter and setter, so a clone is never taken while the setter
        /// swaps the image.
        /// </summary>
        private object avatarLocker = new object();

        #region constructors
        /// <summary>
        /// Used for records that already live in a folder. The base constructor receives the folder
        /// and the stored record, and only then are the name object and the language view attached.
        /// The language view reads dataObject, so it must be created after the base call.
        /// </summary>
        internal ContactItem(Folder folder, IContactRepositoryItem storageItem)
            : base(folder, storageItem)
        {
            name = new ContactName(this);
            languageList = new BindableList<string>(dataObject.LanguageList);
            languageList.CollectionChanged += new EventHandler<NotifyCollectionChangedEventArgs<string>>(languageList_CollectionChanged);
        }

        /// <summary>
        /// Creates a new plain contact by copying an empty ContactComposer of type Contact through
        /// the copying constructor, with null unique and version ids.
        /// </summary>
        public ContactItem()
            : this(new ContactComposer(ContactType.Contact)) { }

        /// <summary>
        /// Builds a detached contact from any IContact. Each entry collection is copied into fresh
        /// data objects, and scalar fields are passed across. Created and Updated both get the
        /// current UTC time, and the account id is taken from the default local account's
        /// configuration. No folder is given, and uniqueId and versionId may be null, as the
        /// single-argument constructor passes them.
        /// </summary>
        public ContactItem(IContact item, string uniqueId, string versionId)
        {
            // Each list is sized from the source count, so it is allocated once. The copies keep
            // the source order.
            List<Data.ContactEmail> emailCollection = new List<Data.ContactEmail>(item.Emails.Count);
            List<Data.ContactHomepage> homepageCollection = new List<Data.ContactHomepage>(item.URIs.Count);
            List<Data.ContactTelephone> telephoneCollection = new List<Data.ContactTelephone>(item.Telephones.Count);
            List<Data.ContactAddress> addressCollection = new List<Data.ContactAddress>(item.Addresses.Count);
            List<Data.ContactIM> instantManagerCollection = new List<Data.ContactIM>(item.InstantMessengers.Count);
            CategoryRelationList categoryRelationList = new CategoryRelationList(item.CategoryRelations.Count);

            foreach (IContactEmail email in item.Emails)
            {
                // Each copied entry gets 0 as its first constructor argument, the same for every
                // new entry in every loop below.
                emailCollection.Add(new Data.ContactEmail(0, email));
            }
            foreach (IContactHomepage homepage in item.URIs)
            {
                homepageCollection.Add(new Data.ContactHomepage(0, homepage));
            }
            foreach (IContactTelephone telephone in item.Telephones)
            {
                telephoneCollection.Add(new Data.ContactTelephone(0, telephone));
            }
            foreach (IContactAddress address in item.Addresses)
            {
                addressCollection.Add(new Data.ContactAddress(0, address));
            }
            foreach (IContactIM instantManager in item.InstantMessengers)
            {
                instantManagerCollection.Add(new Data.ContactIM(0, instantManager));
            }
            foreach (ICategoryRelation categoryRelation in item.CategoryRelations)
            {
                // Only the category of each source relation is carried over.
                categoryRelationList.Add(new Data.CategoryRelation(0, categoryRelation.Category));
            }

            // Only the HasAttachments bit is derived from the source here. When the source is
            // itself a ContactItem, its full flag set replaces this value further down.
            ContactObjectFlags flags = 0;
            if (item.HasAttachments)
                flags |= ContactObjectFlags.HasAttachments;

            // The arguments must follow the ContactRepositoryItem constructor's order exactly. The
            // language list is copied into a new List, so later edits to this contact's languages
            // do not touch the source contact's collection.
            dataObject = new ContactRepositoryItem(
                flags, item.Type,
                item.Gender, item.Birthday,
                new Data.ContactName(item.Name),
                item.FileAs, item.ListSubscribe, item.ListUnsubscribe, item.ListHelp,
                emailCollection, homepageCollection, telephoneCollection, addressCollection, instantManagerCollection,
                item.Comment, item.Description,
                item.Organization, item.Title,
                new List<string>(item.LanguageList),
                item.Avatar, item.OriginalCard,
                item.AssistantsName, item.AssistantsPhone,
                item.ManagersName, item.ManagersPhone,
                item.ReferredBy, item.Spouse, item.Children,
                item.Anniversary,
                item.Hobbies, item.Department,
                DateTime.UtcNow, DateTime.UtcNow,
                item.Profession, item.Office, item.BankAccount,
                AccountManager.Instance.DefaultLocalAccount.Configuration.ConfigurationUID,
                0, uniqueId, versionId,
                0, 0,
                item.PrivacyClass,
                categoryRelationList
                );

            // These are attached only now because the language view reads the data object assigned
            // just above.
            name = new ContactName(this);
            languageList = new BindableList<string>(dataObject.LanguageList);
            languageList.CollectionChanged += new EventHandler<NotifyCollectionChangedEventArgs<string>>(languageList_CollectionChanged);

            // Copying a ContactItem carries its flags over verbatim, replacing the single bit
            // computed earlier. The assignment writes dataObject directly, so it bypasses the
            // Flags setter and its HasAttachments check.
            ContactItem sourceContact = item as ContactItem;
            if (sourceContact != null)
            {
                this.dataObject.Flags = sourceContact.Flags;
            }
		}

        public ContactItem(IContact contact)
            : this(contact, null, null)
        { }
        #endregion

        #region data object updating
        /// <summary>
        /// The base Repository cast to the contact repository interface. The as-cast yields null
        /// when the repository is of another kind. Modify uses it to persist edits to individual
        /// entries.
        /// </summary>
        internal IContactRepository ContactRepository
        {
            get { return Repository as IContactRepository; }
        }

        /// <summary>
        /// Replacing the stored record also rebuilds the language view over the new record's list
        /// and subscribes the change handler again. Without this, LanguageList would keep editing
        /// the previous record's list.
        /// </summary>
        internal override IContactRepositoryItem DataObject
        {
            get
            {
                return base.DataObject;
            }
            set
            {
                base.DataObject = value;
                languageList = new BindableList<string>(dataObject.LanguageList);
                languageList.CollectionChanged += new EventHandler<NotifyCollectionChangedEventArgs<string>>(languageList_CollectionChanged);
            }
        }
        #endregion

        #region general details
        /// <summary>
        /// Finds the owning account among the local accounts by the stored AccountId. int.Parse
        /// requires that id to be a decimal integer string: a non-numeric value throws
        /// FormatException and a null one throws ArgumentNullException.
        /// </summary>
        public IAccount Account
        {
            get { return AccountManager.Instance.LocalAccounts.GetAccountById(int.Parse(dataObject.AccountId)); }
        }

        public ContactType Type
        {
            get { return dataObject.Type; }
        }

        /// <summary>
        /// Setters in this class share one pattern. They act only when the new value differs, write
        /// the data object, name the changed field with UpdateField and wrap both steps in
        /// BeginUpdate and EndUpdate. Assigning an equal value therefore records nothing.
        /// </summary>
        public PrivacyClass PrivacyClass
        {
            get { return dataObject.Class; }
            set
            {
                // object.Equals also handles a null on either side.
                if (!object.Equals(dataObject.Class, value))
                {
                    BeginUpdate();

                    dataObject.Class = value;
                    // The field names passed to UpdateField are lower camel case, for example
                    // "class" for PrivacyClass. They do not always match the property name.
                    UpdateField(this, "class");

                    EndUpdate();
                }
            }
        }

        public Gender Gender
        {
            get { return dataObject.Gender; }
            set
            {
                if (dataObject.Gender != value)
                {
                    BeginUpdate();

                    dataObject.Gender = value;
                    UpdateField(this, "gender");

                    EndUpdate();
                }
            }
        }

        public DateTime Birthday
        {
            get { return dataObject.Birthday; }
            set
            {
                if (dataObject.Birthday != value)
                {
                    BeginUpdate();

                    dataObject.Birthday = value;
                    UpdateField(this, "birthday");

                    EndUpdate();
                }
            }
        }

        public IContactName Name
        {
            get { return name; }
        }

        /// <summary>
        /// These string setters compare through their own getter, which returns the stored value,
        /// so the effect is the same as comparing dataObject directly. Strings compare by content,
        /// and null differs from the empty string.
        /// </summary>
        public string FileAs
        {
            get { return dataObject.FileAs; }
            set
            {
                if (FileAs != value)
                {
                    BeginUpdate();

                    dataObject.FileAs = value;
                    UpdateField(this, "fileAs");

                    EndUpdate();
                }
            }
        }

        public string ListSubscribe
        {
            get { return dataObject.ListSubscribe; }
            set
            {
                if (ListSubscribe != value)
                {
                    BeginUpdate();

                    dataObject.ListSubscribe = value;
                    UpdateField(this, "listSubscribe");

                    EndUpdate();
                }
            }
        }

        public string ListUnsubscribe
        {
            get { return dataObject.ListUnsubscribe; }
            set
            {
                if (ListUnsubscribe != value)
                {
                    BeginUpdate();

                    dataObject.ListUnsubscribe = value;
                    UpdateField(this, "listUnsubscribe");

                    EndUpdate();
                }
            }
        }

        public string ListHelp
        {
            get { return dataObject.ListHelp; }
            set
            {
                if (ListHelp != value)
                {
                    BeginUpdate();

                    dataObject.ListHelp = value;
                    UpdateField(this, "listHelp");

                    EndUpdate();
                }
            }
        }
        #endregion

        #region contact details
        // email
        public ICollection<IContactEmail> Emails
        {
            // Created on first read and kept afterwards. The collection is given this item as its
            // owner.
            get
            {
                if (emails == null)
                {
                    emails = new ContactEmailCollection(this);
                }
                return emails;
            }
        }
        // url
        public ICollection<IContactHomepage> URIs
        {
            get
            {
                if (homepages == null)
                {
                    homepages = new ContactHomepageCollection(this);
                }
                return homepages;
            }
        }
        /// <summary>
        /// Each group property filters URIs by the purpose text before its last underscore.
        /// HomePageURLs yields the URL_1, URL_2 and URL_3 entries, and FreeBusyURIs yields FBURL_1.
        /// The sequences are lazy and scan URIs again on every enumeration.
        /// </summary>
        public IEnumerable<IContactHomepage> HomePageURLs { get { return getURLsByGroup("URL"); } }
        public IEnumerable<IContactHomepage> FreeBusyURIs { get { return getURLsByGroup("FBURL"); } }
        public IEnumerable<IContactHomepage> CalendarRequestURIs { get { return getURLsByGroup("CALADRURI"); } }
        public IEnumerable<IContactHomepage> CalendarURIs { get { return getURLsByGroup("CALURI"); } }

        // telephone
        public ICollection<IContactTelephone> Telephones
        {
            get
            {
                if (telephones == null)
                {
                    telephones = new ContactTelephoneCollection(this);
                }
                return telephones;
            }
        }

        // address
        public ICollection<IContactAddress> Addresses
        {
            get
            {
                if (addresses == null)
                {
                    addresses = new ContactAddressCollection(this);
                }
                return addresses;
            }
        }

        // instant messaging
        public ICollection<IContactIM> InstantMessengers
        {
            get
            {
                if (instantMessengers == null)
                {
                    instantMessengers = new ContactIMCollection(this);
                }
                return instantMessengers;
            }
        }

        /// <summary>
        /// Free-text note. It follows the same compare-then-record setter pattern as the fields
        /// above.
        /// </summary>
        public string Comment
        {
            get { return dataObject.Comment; }
            set
            {
                if (Comment != value)
                {
                    BeginUpdate();

                    dataObject.Comment = value;
                    UpdateField(this, "comment");

                    EndUpdate();
                }
            }
        }
        #endregion

        #region business contact details
        public string Description
        {
            get { return dataObject.Description; }
            set
            {
                if (Description != value)
                {
                    BeginUpdate();

                    dataObject.Description = value;
                    UpdateField(this, "description");

                    EndUpdate();
                }
            }
        }

        public string Organization
        {
            get { return dataObject.Organization; }
            set
            {
                if (Organization != value)
                {
                    BeginUpdate();

                    dataObject.Organization = value;
                    UpdateField(this, "organization");

                    EndUpdate();
                }
            }
        }

        public string Title
        {
            get { return dataObject.Title; }
            set
            {
                if (Title != value)
                {
                    BeginUpdate();

                    dataObject.Title = value;
                    UpdateField(this, "title");

                    EndUpdate();
                }
            }
        }

        /// <summary>
        /// Returns the bindable view, so adds and removes fire languageList_CollectionChanged and
        /// are recorded as a change to languageList.
        /// </summary>
        public ICollection<string> LanguageList
        {
            get { return languageList; }
        }
        #endregion

        #region vCard & avatar details
        /// <summary>
        /// The getter returns a clone of the stored image, so a caller that disposes or draws on
        /// its copy leaves the stored image untouched. It returns null when no avatar is stored.
        /// </summary>
        public Image Avatar
        {
            get
            {
                lock (avatarLocker)
                {
                    if (dataObject.Avatar != null)
                        return dataObject.Avatar.Clone() as Image;
                    return null;
                }
            }
            set
            {
                lock (avatarLocker)
                {
                    // The check is by reference, and the given image itself, not a copy, becomes
                    // the stored avatar.
                    if (dataObject.Avatar != value)
                    {
                        dataObject.Avatar = value;
                    }
                }
            }
        }
        /// <summary>
        /// Returns the first non-empty value from this list: FileAs, the display name and
        /// Organization, each trimmed; then the primary email's name; then its address, both
        /// untrimmed. With none of these it returns the fixed placeholder text. Example: a FileAs
        /// of two spaces is not empty, so the caption is the empty string after trimming and the
        /// chain stops there.
        /// </summary>
        public string Caption
        {
            get
            {
                if (!string.IsNullOrEmpty(FileAs))
                    return FileAs.Trim();
                if (!string.IsNullOrEmpty(Name.DisplayName))
                    return Name.DisplayName.Trim();
                if (!string.IsNullOrEmpty(Organization))
                    return Organization.Trim();

                IContactEmail pEmail = PrimaryEmail;
                if (pEmail != null)
                {
                    if (!string.IsNullOrEmpty(pEmail.Email.Name))
                        return pEmail.Email.Name;
                    if (!string.IsNullOrEmpty(pEmail.Email.Address))
                        return pEmail.Email.Address;
                }
                return "-Unnamed Contact-";
            }
        }
        /// <summary>
        /// Returns the stored card itself, not a clone, and does not fold in the current contact
        /// fields.
        /// </summary>
        public Card OriginalCard
        {
            get { return dataObject.Card; }
        }
        /// <summary>
        /// Shortcut for GetCard at version 4.0.
        /// </summary>
        public Card Card
        {
            get { return this.GetCard(new Version(4, 0)); }
        }
        /// <summary>
        /// When a card is already stored, a clone of it is brought up to date from the current
        /// contact fields, so the stored card keeps its own content. When none is stored, card
        /// starts as null, and whatever UpdateCardFromContact leaves in it is saved as the stored
        /// card. That first result is then shared with dataObject.Card, and later calls work on
        /// clones of it.
        /// </summary>
        public Card GetCard(Version version)
        {
            Card card = null;
            bool initialization = false;
            if (dataObject.Card == null)
            {
                initialization = true;
            }
            else
            {
                card = dataObject.Card.Clone() as Card;
            }

            // Passed by ref so the converter can put a new card into the variable. In the
            // initialization case it is handed null.
            ContactConvert.UpdateCardFromContact(ref card, this, version);

            if (initialization)
            {
                dataObject.Card = card;
            }

            return card;
        }
        #endregion

        #region organizer details
        /// <summary>
        /// The organizer fields below each store one text or date value and follow the same
        /// compare-then-record setter pattern.
        /// </summary>
        public string AssistantsName
        {
            get { return dataObject.AssistantsName; }
            set
            {
                if (dataObject.AssistantsName != value)
                {
                    BeginUpdate();

                    dataObject.AssistantsName = value;
                    UpdateField(this, "assistantsName");

                    EndUpdate();
                }
            }
        }

        public string AssistantsPhone
        {
            get { return dataObject.AssistantsPhone; }
            set
            {
                if (dataObject.AssistantsPhone != value)
                {
                    BeginUpdate();

                    dataObject.AssistantsPhone = value;
                    UpdateField(this, "assistantsPhone");

                    EndUpdate();
                }
            }
        }

        public string ManagersName
        {
            get { return dataObject.ManagersName; }
            set
            {
                if (dataObject.ManagersName != value)
                {
                    BeginUpdate();

                    dataObject.ManagersName = value;
                    UpdateField(this, "managersName");

                    EndUpdate();
                }
            }
        }

        public string ManagersPhone
        {
            get { return dataObject.ManagersPhone; }
            set
            {
                if (dataObject.ManagersPhone != value)
                {
                    BeginUpdate();

                    dataObject.ManagersPhone = value;
                    UpdateField(this, "managersPhone");

                    EndUpdate();
                }
            }
        }

        public string ReferredBy
        {
            get { return dataObject.ReferredBy; }
            set
            {
                if (dataObject.ReferredBy != value)
                {
                    BeginUpdate();

                    dataObject.ReferredBy = value;
                    UpdateField(this, "referredBy");

                    EndUpdate();
                }
            }
        }

        public string Spouse
        {
            get { return dataObject.Spouse; }
            set
            {
                if (dataObject.Spouse != value)
                {
                    BeginUpdate();

                    dataObject.Spouse = value;
                    UpdateField(this, "spouse");

                    EndUpdate();
                }
            }
        }

        public string Children
        {
            get { return dataObject.Children; }
            set
            {
                if (dataObject.Children != value)
                {
                    BeginUpdate();

                    dataObject.Children = value;
                    UpdateField(this, "children");

                    EndUpdate();
                }
            }
        }

        public DateTime Anniversary
        {
            get { return dataObject.Anniversary; }
            set
            {
                if (dataObject.Anniversary != value)
                {
                    BeginUpdate();

                    dataObject.Anniversary = value;
                    UpdateField(this, "anniversary");

                    EndUpdate();
                }
            }
        }

        public string Hobbies
        {
            get { return dataObject.Hobbies; }
            set
            {
                if (dataObject.Hobbies != value)
                {
                    BeginUpdate();

                    dataObject.Hobbies = value;
                    UpdateField(this, "hobbies");

                    EndUpdate();
                }
            }
        }

        public string Department
        {
            get { return dataObject.Department; }
            set
            {
                if (dataObject.Department != value)
                {
                    BeginUpdate();

                    dataObject.Department = value;
                    UpdateField(this, "department");

                    EndUpdate();
                }
            }
        }

        /// <summary>
        /// Created can be overwritten through this setter. Updated has no setter; within this class
        /// it is stamped only by Modify, Add and Remove.
        /// </summary>
        public DateTime Created
        {
            get { return dataObject.Created; }
            set
            {
                if (dataObject.Created != value)
                {
                    BeginUpdate();

                    dataObject.Created = value;
                    UpdateField(this, "created");

                    EndUpdate();
                }
            }
        }
        public DateTime Updated
        {
            get { return dataObject.Updated; }
        }

        public string Profession
        {
            get { return dataObject.Profession; }
            set
            {
                if (dataObject.Profession != value)
                {
                    BeginUpdate();

                    dataObject.Profession = value;
                    UpdateField(this, "profession");

                    EndUpdate();
                }
            }
        }

        public string Office
        {
            get { return dataObject.Office; }
            set
            {
                if (dataObject.Office != value)
                {
                    BeginUpdate();

                    dataObject.Office = value;
                    UpdateField(this, "office");

                    EndUpdate();
                }
            }
        }

        public string BankAccount
        {
            get { return dataObject.BankAccount; }
            set
            {
                if (dataObject.BankAccount != value)
                {
                    BeginUpdate();

                    dataObject.BankAccount = value;
                    UpdateField(this, "bankAccount");

                    EndUpdate();
                }
            }
        }
        #endregion

        #region item attachments
        /// <summary>
        /// Reads the flag rather than counting attachments. The attachment branches of Add and
        /// Remove keep the flag in step with the collection.
        /// </summary>
        public bool HasAttachments
        {
            get { return (Flags & ContactObjectFlags.HasAttachments) != 0; }
        }

        /// <summary>
        /// Created on first read. Add and Remove rely on this getter to make sure the field exists.
        /// </summary>
        public ICollection<MailClient.Attachments.IAttachment> Attachments
        {
            get
            {
                if (attachments == null)
                {
                    attachments = new AttachmentItemCollection<ContactItem, IContactRepositoryItem>(this);
                }
                return attachments;
            }
        }
        #endregion

        #region item categories
        /// <summary>
        /// These constants tell the attachment and category code that the owner is a contact.
        /// </summary>
        public AttachmentsItemType AttachmentsItemType
        {
            get { return Storage.AttachmentsItemType.Contact; }
        }

        public CategoryParentTypes CategoryParentType
        {
            get { return CategoryParentTypes.Contact; }
        }

        /// <summary>
        /// Created on first read with this item as owner.
        /// </summary>
        public ItemCategoryCollection Categories
        {
            get
            {
                if (categories == null)
                {
                    categories = new ItemCategoryCollection(this);
                }
                return categories;
            }
        }

        /// <summary>
        /// Created on first read. Remove notifies it only after it exists.
        /// </summary>
        public ICollection<ICategoryRelation> CategoryRelations
        {
            get
            {
                if (categoryRelations == null)
                {
                    categoryRelations = new ItemCategoryRelationsCollection<ContactItem, IContactRepositoryItem>(this);
                }
                return categoryRelations;
            }
        }
        #endregion

        /// <summary>
        /// The setter rejects any change to HasAttachments and passes every other change to
        /// SetFlags.
        /// </summary>
        public ContactObjectFlags Flags
        {
            get { return dataObject.Flags; }
            set
            {
                if (dataObject.Flags != value)
                {
                    // The XOR gives exactly the bits that would change. Example: current flags
                    // HasAttachments and new value 0 give a mask of HasAttachments, so the setter
                    // throws. Toggling any other bit while keeping HasAttachments as it is passes
                    // the check.
                    ContactObjectFlags mask = value ^ dataObject.Flags;
                    if (((int)mask & (int)ContactObjectFlags.HasAttachments) != 0)
                    {
                        throw new MailExceptions.OperationException(Resources.Storage.Application.Contact.InvalidOperation);
                    }
                    SetFlags(value);
                }
            }
        }

        /// <summary>
        /// Writes the flags with no HasAttachments check. It is called by Flags after its check and
        /// by the attachment branches of Add and Remove, which are the only places in this class
        /// that change that bit.
        /// </summary>
        protected void SetFlags(ContactObjectFlags flags)
        {
            BeginUpdate();

            dataObject.Flags = flags;
            UpdateField(this, "flags");

            EndUpdate();
        }

        /// <summary>
        /// Any add, remove or replace in the language list records the whole list as changed. The
        /// event arguments are not inspected.
        /// </summary>
        private void languageList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs<string> e)
        {
            BeginUpdate();

            UpdateField(this, "languageList");

            EndUpdate();
        }

        #region methods for object actions
        /// <summary>
        /// Every change first stamps Updated with the current UTC time and records it. The method
        /// then dispatches on the runtime type of action.UpdatedObject. Changes to the contact
        /// itself or its name go to the base implementation. Entry changes are persisted through
        /// the contact repository, and attachment and category relation items apply the change
        /// themselves. Any other type throws NotImplementedException, after Updated has already
        /// been set.
        /// </summary>
        protected override void Modify(ItemUpdateAction action)
        {
            dataObject.Updated = DateTime.UtcNow;
            UpdateField(this, "updated");

            if (action.UpdatedObject is ContactItem || action.UpdatedObject is ContactName)
            {
                base.Modify(action);
            }
            else if (action.UpdatedObject is ContactEmail)
            {
                // Each entry branch wraps the single changed data object in a one-element array
                // and passes action.Fields along, so the repository learns which fields of that
                // entry changed.
                ContactRepository.ModifyEmail(dataObject, new Data.ContactEmail[] 
                { (action.UpdatedObject as ContactEmail).dataObject }, action.Fields);
            }
            else if (action.UpdatedObject is ContactAddress)
            {
                ContactRepository.ModifyAddress(dataObject, new Data.ContactAddress[]
                { (action.UpdatedObject as ContactAddress).dataObject }, action.Fields);
            }
            else if (action.UpdatedObject is ContactTelephone)
            {
                ContactRepository.ModifyTelephone(dataObject, new Data.ContactTelephone[]
                { (action.UpdatedObject as ContactTelephone).dataObject }, action.Fields);
            }
            else if (action.UpdatedObject is ContactHomepage)
            {
                ContactRepository.ModifyHomepage(dataObject, new Data.ContactHomepage[]
                { (action.UpdatedObject as ContactHomepage).dataObject }, action.Fields);
            }
            else if (action.UpdatedObject is ContactIM)
            {
                ContactRepository.ModifyIM(dataObject, new Data.ContactIM[]
                { (action.UpdatedObject as ContactIM).dataObject }, action.Fields);
            }
            else if (action.UpdatedObject is AttachmentItem<ContactItem, IContactRepositoryItem>)
            {
                (action.UpdatedObject as AttachmentItem<ContactItem, IContactRepositoryItem>).Modify(action);
            }
            else if (action.UpdatedObject is CategoryRelationItem<ContactItem, IContactRepositoryItem>)
            {
                (action.UpdatedObject as CategoryRelationItem<ContactItem, IContactRepositoryItem>).Modify(action);
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Stamps Updated, then inserts the new entry's data object into this contact's record. The
        /// record's Add methods return the stored entries, and each one is written back into the
        /// entry object with this contact as its parent. From then on the entry object refers to
        /// the stored copy, not the data it was created with. With a one-element input the loop
        /// normally runs once; if more entries came back, the last one would stay.
        /// </summary>
        protected override void Add(ItemUpdateAction action)
        {
            dataObject.Updated = DateTime.UtcNow;
            UpdateField(this, "updated");

            if (action.UpdatedObject is ContactEmail)
            {
                ContactEmail email = action.UpdatedObject as ContactEmail;
                IEnumerable<Data.ContactEmail> list = dataObject.AddEmail(new Data.ContactEmail[] { email.dataObject });
                foreach (Data.ContactEmail currentEmail in list)
                {
                    email.dataObject = currentEmail;
                    email.parentItem = this;
                }
            }
            else if (action.UpdatedObject is ContactAddress)
            {
                ContactAddress address = action.UpdatedObject as ContactAddress;
                IEnumerable<Data.ContactAddress> list = dataObject.AddAddress(new Data.ContactAddress[] { address.dataObject });
                foreach (Data.ContactAddress currentAddress in list)
                {
                    address.dataObject = currentAddress;
                    address.parentItem = this;
                }
            }
            else if (action.UpdatedObject is ContactTelephone)
            {
                ContactTelephone telephone = action.UpdatedObject as ContactTelephone;
                IEnumerable<Data.ContactTelephone> list = dataObject.AddTelephone(new Data.ContactTelephone[] { telephone.dataObject });
                foreach (Data.ContactTelephone currentTelephone in list)
                {
                    telephone.dataObject = currentTelephone;
                    telephone.parentItem = this;
                }
            }
            else if (action.UpdatedObject is ContactHomepage)
            {
                ContactHomepage homepage = action.UpdatedObject as ContactHomepage;
                IEnumerable<Data.ContactHomepage> list = dataObject.AddHomepage(new Data.ContactHomepage[] { homepage.dataObject });
                foreach (Data.ContactHomepage currentHompage in list)
                {
                    homepage.dataObject = currentHompage;
                    homepage.parentItem = this;
                }
            }
            else if (action.UpdatedObject is ContactIM)
            {
                ContactIM instantMessenger = action.UpdatedObject as ContactIM;
                IEnumerable<Data.ContactIM> list = dataObject.AddIM(new Data.ContactIM[] { instantMessenger.dataObject });
                foreach (Data.ContactIM currentMessenger in list)
                {
                    instantMessenger.dataObject = currentMessenger;
                    instantMessenger.parentItem = this;
                    // A newly added messenger takes its current presence from the IM manager, so
                    // IsSomeIMOnline and HighestIMOnlineStatus reflect it at once.
                    instantMessenger.Status = IMManager.Instance.GetItemStatus(instantMessenger).Status;
                }
            }
            else if (action.UpdatedObject is Attachment.AttachmentItem<ContactItem, IContactRepositoryItem>)
            {
                // Reading the property creates the attachments collection when needed, because the
                // next line uses the field directly.
                var _ = this.Attachments;
                attachments.AddAttachment(action);
                // The flag is set through SetFlags because the Flags setter throws on any change
                // to HasAttachments.
                SetFlags(Flags | ContactObjectFlags.HasAttachments);
            }
            else if (action.UpdatedObject is CategoryRelationItem<ContactItem, IContactRepositoryItem>)
            {
                CategoryRelationItem<ContactItem, IContactRepositoryItem> item = action.UpdatedObject as CategoryRelationItem<ContactItem, IContactRepositoryItem>;
                // Category relations follow the same pattern as the entries: add the data object,
                // then rebind the relation object to the stored copy and to this contact.
                IEnumerable<Data.CategoryRelation> list = dataObject.AddCategoryRelation(new Data.CategoryRelation[] { item.dataObject });
                foreach (Data.CategoryRelation relation in list)
                {
                    item.dataObject = relation;
                    item.parentItem = this;
                }
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Stamps Updated and removes the entry's data object from the record. It then tells the
        /// matching collection, if that collection has been created, through
        /// DependentObjectRemoved. The null checks skip collections that were never created.
        /// </summary>
        protected override void Remove(ItemUpdateAction action)
        {
            dataObject.Updated = DateTime.UtcNow;
            UpdateField(this, "updated");

            if (action.UpdatedObject is ContactEmail)
            {
                ContactEmail email = action.UpdatedObject as ContactEmail;
                dataObject.RemoveEmail(new Data.ContactEmail[] { email.dataObject });
                if (emails != null)
                {
                    emails.DependentObjectRemoved(email.dataObject);
                }
            }
            else if (action.UpdatedObject is ContactAddress)
            {
                ContactAddress address = action.UpdatedObject as ContactAddress;
                dataObject.RemoveAddress(new Data.ContactAddress[] { address.dataObject });
                if (addresses != null)
                {
                    addresses.DependentObjectRemoved(address.dataObject);
                }
            }
            else if (action.UpdatedObject is ContactTelephone)
            {
                ContactTelephone telephone = action.UpdatedObject as ContactTelephone;
                dataObject.RemoveTelephone(new Data.ContactTelephone[] { telephone.dataObject });
                if (telephones != null)
                {
                    telephones.DependentObjectRemoved(telephone.dataObject);
                }
            }
            else if (action.UpdatedObject is ContactHomepage)
            {
                ContactHomepage homepage = action.UpdatedObject as ContactHomepage;
                dataObject.RemoveHomepage(new Data.ContactHomepage[] { homepage.dataObject });
                if (homepages != null)
                {
                    homepages.DependentObjectRemoved(homepage.dataObject);
                }
            }
            else if (action.UpdatedObject is ContactIM)
            {
                ContactIM instantMessenger = action.UpdatedObject as ContactIM;
                dataObject.RemoveIM(new Data.ContactIM[] { instantMessenger.dataObject });
                if (instantMessengers != null)
                {
                    instantMessengers.DependentObjectRemoved(instantMessenger.dataObject);
                }
            }
            else if (action.UpdatedObject is AttachmentItem<ContactItem, IContactRepositoryItem>)
            {
                // Makes sure the collection exists before its field is used.
                var _ = this.Attachments;
                attachments.RemoveAttachment(action);
                // The HasAttachments bit is cleared only once the last attachment is gone, by
                // ANDing with its complement. Example: if HasAttachments and one other bit are
                // set, only the other bit remains. While attachments remain, the flag stays set.
                if (attachments.Count == 0)
                    SetFlags(Flags & (ContactObjectFlags)~ContactObjectFlags.HasAttachments);
            }
            else if (action.UpdatedObject is CategoryRelationItem<ContactItem, IContactRepositoryItem>)
            {
                CategoryRelationItem<ContactItem, IContactRepositoryItem> item = action.UpdatedObject as CategoryRelationItem<ContactItem, IContactRepositoryItem>;
                dataObject.RemoveCategoryRelation(new Data.CategoryRelation[] { item.dataObject });
                if (categoryRelations != null)
                {
                    categoryRelations.DependentObjectRemoved(item.dataObject);
                }
            }
            else
            {
                throw new NotImplementedException();
            }
        }
        #endregion

        /// <summary>
        /// Hashes by the stored object id cast to int, so two items over the same record hash
        /// alike.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)this.dataObject.Oid;
        }

        #region class overrides
        /// <summary>
        /// Two contact items are equal when their ToString texts match; any other object is
        /// compared with base.Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            ContactItem contact = (obj as ContactItem);
            if (contact != null)
            {
                return ToString() == obj.ToString();
            }
            return base.Equals(obj);
        }

        /// <summary>
        /// Delegates to the base class. Equals relies on this text.
        /// </summary>
        public override string ToString()
        {
            return base.ToString();
        }
        #endregion

        /// Holder for temporary contact address for arbitrary purpose
        private class VirtualContactAddress : IContactAddress
        {
            /// <summary>
            /// item is the owning contact and purpose the address purpose this object represents.
            /// createdAddress holds the last address this object added.
            /// </summary>
            ContactItem item;
            string purpose;
            IContactAddress createdAddress;
            /// <summary>
            /// Represents an address purpose the contact may not have yet, so callers can read and
            /// write it without checking first.
            /// </summary>
            public VirtualContactAddress(ContactItem item, string purpose)
            {
                this.item = item;
                this.purpose = purpose;
            }

            /// <summary>
            /// Looks up the contact's first address with this purpose on every call. Once any code
            /// adds such an address, this object reads and writes that one. With create set and no
            /// match, it adds an empty address with this purpose, marked primary only when the
            /// contact has no addresses yet. It then searches again without creating, so it returns
            /// the entry as the collection holds it. It returns null when no address has the
            /// purpose.
            /// </summary>
            IContactAddress GetAddress(bool create)
            {
                foreach (IContactAddress address in item.Addresses)
                {
                    if (address.Purpose == purpose)
                        return address;
                }
                if (create)
                {
                    createdAddress = new MailClient.Contact.ContactAddress(
                        string.Empty, string.Empty, string.Empty, string.Empty,
                        string.Empty, string.Empty,
                        purpose, string.Empty, string.Empty, item.Addresses.Count == 0
                        );
                    item.Addresses.Add(createdAddress);
                    return GetAddress(false);
                }
                return null;
            }

            #region IContactAddress Members
            /// <summary>
            /// Reads give an empty string while no address exists. Null or empty writes are
            /// ignored, so clearing a field on a missing address does not create one; any other
            /// value creates the address first. The same rule holds for every string member below.
            /// </summary>
            public string City
            {
                get
                {
                    IContactAddress address = GetAddress(false);
                    if (address != null)
                        return address.City;
                    return string.Empty;
                }
                set
                {
                    if (!string.IsNullOrEmpty(value))
                        GetAddress(true).City = value;
                }
            }

            public string Country
            {
                get
                {
                    IContactAddress address = GetAddress(false);
                    if (address != null)
                        return address.Country;
                    return string.Empty;
                }
                set
                {
                    if (!string.IsNullOrEmpty(value))
                        GetAddress(true).Country = value;
                }
            }

            public string County
            {
                get
                {
                    IContactAddress address = GetAddress(false);
                    if (address != null)
                        return address.County;
                    return string.Empty;
                }
                set
                {
                    if (!string.IsNullOrEmpty(value))
                        GetAddress(true).County = value;
                }
            }

            public string Description
            {
                get
                {
                    IContactAddress address = GetAddress(false);
                    if (address != null)
                        return address.Description;
                    return string.Empty;
                }
                set
                {
                    if (!string.IsNullOrEmpty(value))
                        GetAddress(true).Description = value;
                }
            }

            public string MailingName
            {
                get
                {
                    IContactAddress address = GetAddress(false);
                    if (address != null)
                        return address.MailingName;
                    return string.Empty;
                }
                set
                {
                    if (!string.IsNullOrEmpty(value))
                        GetAddress(true).MailingName = value;
                }
            }

            public string Purpose
            {
                get
                {
                    IContactAddress address = GetAddress(false);
                    if (address != null)
                        return address.Purpose;
                    return string.Empty;
                }
                // Changing the purpose of the found address moves it away from this object's
                // purpose, so later reads through this object no longer find it.
                set { if (!string.IsNullOrEmpty(value)) GetAddress(true).Purpose = value; }
            }

            public string Street
            {
                get
                {
                    IContactAddress address = GetAddress(false);
                    if (address != null)
                        return address.Street;
                    return string.Empty;
                }
                set
                {
                    if (!string.IsNullOrEmpty(value))
                        GetAddress(true).Street = value;
                }
            }

            public string Zip
            {
                get
                {
                    IContactAddress address = GetAddress(false);
                    if (address != null)
                        return address.Zip;
                    return string.Empty;
                }
                set
                {
                    if (!string.IsNullOrEmpty(value))
                        GetAddress(true).Zip = value;
                }
            }

            public string GEO
            {
                get
                {
                    IContactAddress address = GetAddress(false);
                    if (address != null)
                        return address.GEO;
                    return string.Empty;
                }
                set
                {
                    if (!string.IsNullOrEmpty(value))
                        GetAddress(true).GEO = value;
                }
            }

            /// <summary>
            /// Without a real address it reports whether the contact has no addresses, which is the
            /// primary flag GetAddress(true) would give a new one. The setter always creates the
            /// address, even when given false.
            /// </summary>
            public bool IsPrimary
            {
                get
                {
                    IContactAddress address = GetAddress(false);
                    if (address != null)
                        return address.IsPrimary;
                    return item.Addresses.Count == 0;
                }
                set
                {
                    GetAddress(true).IsPrimary = value;
                }
            }

            /// <summary>
            /// A missing address counts as empty.
            /// </summary>
            public bool IsEmpty()
            {
                IContactAddress address = GetAddress(false);
                if (address != null)
                    return address.IsEmpty();
                return true;
            }
            #endregion
        }

        #region generic querying support
        /// <summary>
        /// Without a sort field, the key is the stored object id as a long. Otherwise the field's
        /// Expression is compared with each ContactSort entry in turn, and the first match decides.
        /// Text keys are lower-cased with the invariant culture so sorting ignores case. Dates and
        /// the gender value are returned as they are. An expression that matches none of the
        /// entries throws NotImplementedException.
        /// </summary>
        public override IComparable GetKeyFromObject(SortField field)
        {
            if (field == null)
                return (long)this.DataObject.Oid;

            if (field.Expression == ContactSort.Gender.Expression)
                return Gender;
            if (field.Expression == ContactSort.Birthday.Expression)
                return Birthday;
            if (field.Expression == ContactSort.Salutation.Expression)
                return Name.Salutation.ToLowerInvariant();
            if (field.Expression == ContactSort.FirstName.Expression)
                return Name.FirstName.ToLowerInvariant();
            if (field.Expression == ContactSort.MiddleName.Expression)
                return Name.MiddleName.ToLowerInvariant();
            if (field.Expression == ContactSort.LastName.Expression)
                return Name.LastName.ToLowerInvariant();
            if (field.Expression == ContactSort.Suffix.Expression)
                return Name.Suffix.ToLowerInvariant();
            if (field.Expression == ContactSort.DisplayName.Expression)
                return Name.DisplayName.ToLowerInvariant();
            if (field.Expression == ContactSort.NickName.Expression)
                return Name.NickName.ToLowerInvariant();
            if (field.Expression == ContactSort.Initials.Expression)
                return Name.Initials.ToLowerInvariant();
            if (field.Expression == ContactSort.FileAs.Expression)
                return FileAs.ToLowerInvariant();
            if (field.Expression == ContactSort.ListSubscribe.Expression)
                return ListSubscribe.ToLowerInvariant();
            if (field.Expression == ContactSort.ListUnsubscribe.Expression)
                return ListUnsubscribe.ToLowerInvariant();
            if (field.Expression == ContactSort.ListHelp.Expression)
                return ListHelp.ToLowerInvariant();
            if (field.Expression == ContactSort.Comment.Expression)
                return Comment.ToLowerInvariant();
            if (field.Expression == ContactSort.Description.Expression)
                return Description.ToLowerInvariant();
            if (field.Expression == ContactSort.Organization.Expression)
                return Organization.ToLowerInvariant();
            if (field.Expression == ContactSort.Title.Expression)
                return Title.ToLowerInvariant();
            // The key is the comma-joined language text, so contacts sort by their first language
            // and then by the rest.
            if (field.Expression == ContactSort.Languages.Expression)
                return Languages.ToLowerInvariant();
            if (field.Expression == ContactSort.Prefix.Expression)
                return Name.Prefix.ToLowerInvariant();
            if (field.Expression == ContactSort.AssistantsName.Expression)
                return AssistantsName.ToLowerInvariant();
            if (field.Expression == ContactSort.AssistantsPhone.Expression)
                return AssistantsPhone.ToLowerInvariant();
            if (field.Expression == ContactSort.ManagersName.Expression)
                return ManagersName.ToLowerInvariant();
            if (field.Expression == ContactSort.ManagersPhone.Expression)
                return ManagersPhone.ToLowerInvariant();
            if (field.Expression == ContactSort.ReferredBy.Expression)
                return ReferredBy.ToLowerInvariant();
            if (field.Expression == ContactSort.Spouse.Expression)
                return Spouse.ToLowerInvariant();
            if (field.Expression == ContactSort.Children.Expression)
                return Children.ToLowerInvariant();
            if (field.Expression == ContactSort.Anniversary.Expression)
                return Anniversary;
            if (field.Expression == ContactSort.Hobbies.Expression)
                return Hobbies.ToLowerInvariant();
            if (field.Expression == ContactSort.Department.Expression)
                return Department.ToLowerInvariant();
            if (field.Expression == ContactSort.Created.Expression)
                return Created;
            if (field.Expression == ContactSort.Updated.Expression)
                return Updated;
            if (field.Expression == ContactSort.Profession.Expression)
                return Profession.ToLowerInvariant();
            if (field.Expression == ContactSort.Office.Expression)
                return Office.ToLowerInvariant();
            if (field.Expression == ContactSort.BankAccount.Expression)
                return BankAccount.ToLowerInvariant();
            // The purpose helpers return an empty string when no entry exists, so contacts missing
            // the value sort together.
            if (field.Expression == ContactSort.MobilePhone.Expression)
                return MobilePhone.ToLowerInvariant();
            if (field.Expression == ContactSort.WorkPhone.Expression)
                return WorkPhone.ToLowerInvariant();
            if (field.Expression == ContactSort.WorkPhone2.Expression)
                return WorkPhone2.ToLowerInvariant();
            if (field.Expression == ContactSort.Fax.Expression)
                return FaxWork.ToLowerInvariant();
            if (field.Expression == ContactSort.CarPhone.Expression)
                return CarPhone.ToLowerInvariant();
            if (field.Expression == ContactSort.CompanyPhone.Expression)
                return CompanyPhone.ToLowerInvariant();
            if (field.Expression == ContactSort.HomePhone.Expression)
                return HomePhone.ToLowerInvariant();
            if (field.Expression == ContactSort.HomePhone2.Expression)
                return HomePhone2.ToLowerInvariant();
            if (field.Expression == ContactSort.HomeFax.Expression)
                return HomeFax.ToLowerInvariant();
            if (field.Expression == ContactSort.OtherPhone.Expression)
                return OtherPhone.ToLowerInvariant();
            if (field.Expression == ContactSort.Email1Address.Expression)
                return Email1Address.ToLowerInvariant();
            if (field.Expression == ContactSort.Email1DisplayAs.Expression)
                return Email1DisplayAs.ToLowerInvariant();
            if (field.Expression == ContactSort.Email2Address.Expression)
                return Email2Address.ToLowerInvariant();
            if (field.Expression == ContactSort.Email2DisplayAs.Expression)
                return Email2DisplayAs.ToLowerInvariant();
            if (field.Expression == ContactSort.Email3Address.Expression)
                return Email3Address.ToLowerInvariant();
            if (field.Expression == ContactSort.Email3DisplayAs.Expression)
                return Email3DisplayAs.ToLowerInvariant();
            // The address helpers return an object with empty fields when no such address exists.
            // These reads therefore work on a missing address and create nothing.
            if (field.Expression == ContactSort.WorkAddressMailingName.Expression)
                return WorkAddress.MailingName.ToLowerInvariant();
            if (field.Expression == ContactSort.WorkAddressStreet.Expression)
                return WorkAddress.Street.ToLowerInvariant();
            if (field.Expression == ContactSort.WorkAddressCity.Expression)
                return WorkAddress.City.ToLowerInvariant();
            if (field.Expression == ContactSort.WorkAddressZip.Expression)
                return WorkAddress.Zip.ToLowerInvariant();
            if (field.Expression == ContactSort.WorkAddressCounty.Expression)
                return WorkAddress.County.ToLowerInvariant();
            if (field.Expression == ContactSort.WorkAddressCountry.Expression)
                return WorkAddress.Country.ToLowerInvariant();
            if (field.Expression == ContactSort.HomeAddressMailingName.Expression)
                return HomeAddress.MailingName.ToLowerInvariant();
            if (field.Expression == ContactSort.HomeAddressStreet.Expression)
                return HomeAddress.Street.ToLowerInvariant();
            if (field.Expression == ContactSort.HomeAddressCity.Expression)
                return HomeAddress.City.ToLowerInvariant();
            if (field.Expression == ContactSort.HomeAddressZip.Expression)
                return HomeAddress.Zip.ToLowerInvariant();
            if (field.Expression == ContactSort.HomeAddressCounty.Expression)
                return HomeAddress.County.ToLowerInvariant();
            if (field.Expression == ContactSort.HomeAddressCountry.Expression)
                return HomeAddress.Country.ToLowerInvariant();
            if (field.Expression == ContactSort.OtherAddressMailingName.Expression)
                return OtherAddress.MailingName.ToLowerInvariant();
            if (field.Expression == ContactSort.OtherAddressStreet.Expression)
                return OtherAddress.Street.ToLowerInvariant();
            if (field.Expression == ContactSort.OtherAddressCity.Expression)
                return OtherAddress.City.ToLowerInvariant();
            if (field.Expression == ContactSort.OtherAddressZip.Expression)
                return OtherAddress.Zip.ToLowerInvariant();
            if (field.Expression == ContactSort.OtherAddressCounty.Expression)
                return OtherAddress.County.ToLowerInvariant();
            if (field.Expression == ContactSort.OtherAddressCountry.Expression)
                return OtherAddress.Country.ToLowerInvariant();
            // The messenger helpers match on IMType, and a contact without that messenger gives an
            // empty key.
            if (field.Expression == ContactSort.AIM.Expression)
                return AIM.ToLowerInvariant();
            if (field.Expression == ContactSort.GaduGadu.Expression)
                return GaduGadu.ToLowerInvariant();
            if (field.Expression == ContactSort.GoogleTalk.Expression)
                return GoogleTalk.ToLowerInvariant();
            if (field.Expression == ContactSort.ICQ.Expression)
                return ICQ.ToLowerInvariant();
            if (field.Expression == ContactSort.IRC.Expression)
                return IRC.ToLowerInvariant();
            if (field.Expression == ContactSort.Jabber.Expression)
                return this.Jabber.ToLowerInvariant();
            if (field.Expression == ContactSort.MSN.Expression)
                return MSN.ToLowerInvariant();
            if (field.Expression == ContactSort.Skype.Expression)
                return Skype.ToLowerInvariant();
            if (field.Expression == ContactSort.Yahoo.Expression)
                return Yahoo.ToLowerInvariant();
            if (field.Expression == ContactSort.OtherIM.Expression)
                return OtherIM.ToLowerInvariant();
            if (field.Expression == ContactSort.WebPage.Expression)
                return WebPage.ToLowerInvariant();
            if (field.Expression == ContactSort.WebPage2.Expression)
                return WebPage2.ToLowerInvariant();
            if (field.Expression == ContactSort.WebPage3.Expression)
                return WebPage3.ToLowerInvariant();
            if (field.Expression == ContactSort.FreeBusyURL.Expression)
                return FreeBusyURL.ToLowerInvariant();
            if (field.Expression == ContactSort.CalendarURI.Expression)
                return CalendarURI.ToLowerInvariant();
            if (field.Expression == ContactSort.CalendarRequestURI.Expression)
                return CalendarRequestURI.ToLowerInvariant();
            // Unlike the Caption property, only FileAs and the display name count here. A contact
            // with neither gets an empty key instead of the organization or email fallback.
            if (field.Expression == ContactSort.Caption.Expression)
            {
                if (!string.IsNullOrEmpty(FileAs))
                    return FileAs.Trim().ToLowerInvariant();
                if (!string.IsNullOrEmpty(Name.DisplayName))
                    return Name.DisplayName.Trim().ToLowerInvariant();
                return string.Empty;
            }
            // The key is the encoded form of the primary email, not lower-cased, and null when the
            // contact has no email.
            if (field.Expression == ContactSort.PrimaryEmail.Expression)
            {
                if (PrimaryEmail != null)
                    return PrimaryEmail.Email.ToEncodedString();
                return null;
            }
            // The folder and category keys come from the FolderSort and CategorySort helpers.
            if (field.Expression == ContactSort.Folder.Expression)
            {
                return FolderSort.GetFolderSortKey(this.Folder);
            }
            if (field.Expression == ContactSort.Category.Expression)
            {
                return CategorySort.GetCategorySortKey(this.Categories);
            }

            throw new NotImplementedException();
        }
        #endregion

        #region helper methods to access telephones, addresses and emails generically by purpose
        /// <summary>
        /// Purpose strings follow a GROUP_N form: HOME_1 and HOME_2 are the first and second home
        /// numbers, and getGroupFromPurpose strips the _N part.
        /// </summary>
        public string HomePhone
        {
            get { return getTelephone("HOME_1"); }
            set { setTelephone("HOME_1", value); }
        }
        public string HomePhone2
        {
            get { return getTelephone("HOME_2"); }
            set { setTelephone("HOME_2", value); }
        }
        public string WorkPhone
        {
            get { return getTelephone("WORK_1"); }
            set { setTelephone("WORK_1", value); }
        }
        public string WorkPhone2
        {
            get { return getTelephone("WORK_2"); }
            set { setTelephone("WORK_2", value); }
        }
        public string MobilePhone
        {
            get { return getTelephone("CELL_1"); }
            set { setTelephone("CELL_1", value); }
        }
        public string FaxWork
        {
            get { return getTelephone("FAXWORK_1"); }
            set { setTelephone("FAXWORK_1", value); }
        }
        public string HomeFax
        {
            get { return getTelephone("FAXHOME_1"); }
            set { setTelephone("FAXHOME_1", value); }
        }
        public string CarPhone
        {
            get { return getTelephone("CAR_1"); }
            set { setTelephone("CAR_1", value); }
        }
        public string CompanyPhone
        {
            get { return getTelephone("COMPANY_1"); }
            set { setTelephone("COMPANY_1", value); }
        }
        public string OtherPhone
        {
            get { return getTelephone("OTHER_1"); }
            set { setTelephone("OTHER_1", value); }
        }
        /// <summary>
        /// Returns the number of the first telephone whose purpose matches exactly, case included,
        /// or an empty string when none matches.
        /// </summary>
        private string getTelephone(string purpose)
        {
            foreach (IContactTelephone phone in Telephones)
            {
                if (phone.Purpose == purpose)
                {
                    return phone.Telephone;
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// The loop does not stop at a match, so with duplicate purposes the last match is updated.
        /// With no match it adds a new telephone, marked primary only when the contact has no
        /// telephones yet. The Telephones getter, already called by the loop, guarantees the field
        /// read for that count exists.
        /// </summary>
        private void setTelephone(string purpose, string telephone)
        {
            IContactTelephone existing = null;
            foreach (IContactTelephone phone in Telephones)
            {
                if (phone.Purpose == purpose)
                {
                    existing = phone;
                }
            }
            if (existing == null)
            {
                Telephones.Add(new MailClient.Contact.ContactTelephone(string.Empty, telephone, string.Empty, purpose, string.Empty, this.telephones.Count == 0));
            }
            else
            {
                existing.Telephone = telephone;
            }
        }

        /// <summary>
        /// EMAIL_1 to EMAIL_3 are slot purposes. The Address and DisplayAs properties of one slot
        /// read and write the same entry.
        /// </summary>
        public string Email1Address
        {
            get { return getEmail("EMAIL_1"); }
            set { setEmail("EMAIL_1", value); }
        }
        public string Email1DisplayAs
        {
            get { return getEmailDisplayAs("EMAIL_1"); }
            set { setEmailDisplayAs("EMAIL_1", value); }
        }
        public string Email2Address
        {
            get { return getEmail("EMAIL_2"); }
            set { setEmail("EMAIL_2", value); }
        }
        public string Email2DisplayAs
        {
            get { return getEmailDisplayAs("EMAIL_2"); }
            set { setEmailDisplayAs("EMAIL_2", value); }
        }
        public string Email3Address
        {
            get { return getEmail("EMAIL_3"); }
            set { setEmail("EMAIL_3", value); }
        }
        public string Email3DisplayAs
        {
            get { return getEmailDisplayAs("EMAIL_3"); }
            set { setEmailDisplayAs("EMAIL_3", value); }
        }
        /// <summary>
        /// Returns the address part of the first email with this purpose, or an empty string.
        /// </summary>
        private string getEmail(string purpose)
        {
            foreach (IContactEmail email in Emails)
            {
                if (email.Purpose == purpose)
                {
                    return email.Email.Address;
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// Returns the name part of the first email with this purpose, or an empty string.
        /// </summary>
        private string getEmailDisplayAs(string purpose)
        {
            foreach (IContactEmail email in Emails)
            {
                if (email.Purpose == purpose)
                {
                    return email.Email.Name;
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// Replaces the entry's MailAddress with one built from the given text alone. With no entry
        /// for the purpose, it adds one that is primary only when the contact has no emails. As in
        /// setTelephone, duplicates resolve to the last match.
        /// </summary>
        private void setEmail(string purpose, string email)
        {
            IContactEmail existing = null;
            foreach (IContactEmail _email in Emails)
            {
                if (_email.Purpose == purpose)
                {
                    existing = _email;
                }
            }
            if (existing == null)
            {
                Emails.Add(new MailClient.Contact.ContactEmail(
                    new MailAddress(email),
                    purpose, string.Empty,
                    emails.Count == 0));
            }
            else
            {
                existing.Email = new MailAddress(email);
            }
        }
        /// <summary>
        /// Keeps the existing address and replaces only the name. With no entry for the slot, it
        /// adds one whose address is empty. Setting the address afterwards goes through setEmail,
        /// which builds a new MailAddress from the address text only.
        /// </summary>
        private void setEmailDisplayAs(string purpose, string displayAs)
        {
            IContactEmail existing = null;
            foreach (IContactEmail email in Emails)
            {
                if (email.Purpose == purpose)
                {
                    existing = email;
                }
            }
            if (existing == null)
            {
                Emails.Add(new MailClient.Contact.ContactEmail(
                    new MailAddress(displayAs, string.Empty),
                    purpose, string.Empty, emails.Count == 0));
            }
            else
            {
                existing.Email = new MailAddress(displayAs, existing.Email.Address);
            }
        }

        /// <summary>
        /// PRIMARY is matched as a literal purpose, not by any address's IsPrimary flag.
        /// </summary>
        public IContactAddress PrimaryAddress
        {
            get { return getAddress("PRIMARY"); }
        }
        public IContactAddress WorkAddress
        {
            get { return getAddress("WORK_1"); }
        }
        public IContactAddress HomeAddress
        {
            get { return getAddress("HOME_1"); }
        }
        public IContactAddress OtherAddress
        {
            get { return getAddress("OTHER_1"); }
        }
        /// <summary>
        /// Returns the first real address with the purpose. Otherwise it returns a new
        /// VirtualContactAddress for that purpose, so callers never get null, and writing a
        /// non-empty field through it creates the address.
        /// </summary>
        private IContactAddress getAddress(string purpose)
        {
            foreach (IContactAddress address in Addresses)
            {
                if (address.Purpose == purpose)
                {
                    return address;
                }
            }
            return new VirtualContactAddress(this, purpose);
        }

        /// <summary>
        /// The messenger helpers match by IMType, not by purpose; OtherIM uses IMType.Unknown.
        /// </summary>
        public string AIM
        {
            get { return getIMUIN(IMType.AIM); }
            set { setIMUIN(IMType.AIM, value); }
        }
        public string GaduGadu
        {
            get { return getIMUIN(IMType.GaduGadu); }
            set { setIMUIN(IMType.GaduGadu, value); }
        }
        public string GoogleTalk
        {
            get { return getIMUIN(IMType.GoogleTalk); }
            set { setIMUIN(IMType.GoogleTalk, value); }
        }
        public string ICQ
        {
            get { return getIMUIN(IMType.ICQ); }
            set { setIMUIN(IMType.ICQ, value); }
        }
        public string IRC
        {
            get { return getIMUIN(IMType.IRC); }
            set { setIMUIN(IMType.IRC, value); }
        }
        public string Jabber
        {
            get { return getIMUIN(IMType.Jabber); }
            set { setIMUIN(IMType.Jabber, value); }
        }
        public string MSN
        {
            get { return getIMUIN(IMType.MSN); }
            set { setIMUIN(IMType.MSN, value); }
        }
        public string Skype
        {
            get { return getIMUIN(IMType.Skype); }
            set { setIMUIN(IMType.Skype, value); }
        }
        public string Yahoo
        {
            get { return getIMUIN(IMType.Yahoo); }
            set { setIMUIN(IMType.Yahoo, value); }
        }
        public string OtherIM
        {
            get { return getIMUIN(IMType.Unknown); }
            set { setIMUIN(IMType.Unknown, value); }
        }
        /// <summary>
        /// Returns the uin of the first messenger of this type, or an empty string.
        /// </summary>
        private string getIMUIN(IMType imType)
        {
            foreach (IContactIM im in InstantMessengers)
            {
                if (im.IMType == imType)
                {
                    return im.Uin;
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// Updates the last messenger of this type. If there is none, it adds a new one with status
        /// Unknown, passing the uin in two argument positions.
        /// </summary>
        private void setIMUIN(IMType imType, string uin)
        {
            IContactIM existing = null;
            foreach (IContactIM im in InstantMessengers)
            {
                if (im.IMType == imType)
                {
                    existing = im;
                }
            }
            if (existing == null)
            {
                InstantMessengers.Add(new MailClient.Contact.ContactIM(
                    uin, imType, uin, string.Empty, string.Empty,
                    null, OnlineStatus.Unknown, string.Empty, string.Empty,
                    null));
            }
            else
            {
                existing.Uin = uin;
            }
        }

        /// <summary>
        /// True as soon as one messenger has a status other than Offline, CallOut or the enum's
        /// default value. An empty messenger list gives false.
        /// </summary>
        public bool IsSomeIMOnline
        {
            get
            {
                foreach (IContactIM im in InstantMessengers)
                {
                    if (im.Status != OnlineStatus.Offline
                        && im.Status != default(OnlineStatus)
                        && im.Status != OnlineStatus.CallOut)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Keeps the status with the highest priority from GetOnlineStatusPriority. The comparison
        /// is strict, so ties keep the earlier messenger. Priorities of 0 or less never beat the
        /// starting 0, which leaves Unknown. Example: priorities 2, 5 and 5 pick the first
        /// messenger with 5.
        /// </summary>
        public OnlineStatus HighestIMOnlineStatus
        {
            get
            {
                OnlineStatus highestOnlineStatus = OnlineStatus.Unknown;
                int highestOnlinePriority = 0;
                int currentPriority;

                foreach (IContactIM im in InstantMessengers)
                {
                    currentPriority = MailClient.IM.Common.GetOnlineStatusPriority(im.Status);
                    if (currentPriority > highestOnlinePriority)
                    {
                        highestOnlinePriority = currentPriority;
                        highestOnlineStatus = im.Status;
                    }
                }
                return highestOnlineStatus;
            }
        }

        /// <summary>
        /// Uses the URL of the first FBURL_1 homepage. Without one it returns a FreebusyInfo built
        /// with no URL, never null.
        /// </summary>
        public IFreebusyInfo FreebusyInformation
        {
            get
            {
                foreach (IContactHomepage homepage in URIs)
                {
                    if (homepage.Purpose == "FBURL_1")
                    {
                        return new FreebusyInfo(homepage.Url);
                    }
                }
                return new FreebusyInfo();
            }
        }
        #endregion

        /// <summary>
        /// Joins the languages with a comma and a space. For example, en and de give "en, de", and
        /// an empty list gives an empty string.
        /// </summary>
        public string Languages
        {
            get
            {
                string langs = string.Empty;
                foreach (string language in this.LanguageList)
                {
                    if (langs != string.Empty)
                        langs += ", ";
                    langs += language;
                }
                return langs;
            }
        }

        #region homepage related helpers
        /// <summary>
        /// URL_1 to URL_3 share the group URL, so all three appear in HomePageURLs.
        /// </summary>
        public string WebPage
        {
            get { return getHomepage("URL_1"); }
            set { setHomepage("URL_1", value); }
        }

        public string WebPage2
        {
            get { return getHomepage("URL_2"); }
            set { setHomepage("URL_2", value); }
        }

        public string WebPage3
        {
            get { return getHomepage("URL_3"); }
            set { setHomepage("URL_3", value); }
        }

        public string FreeBusyURL
        {
            get { return getHomepage("FBURL_1"); }
            set { setHomepage("FBURL_1", value); }
        }

        public string CalendarURI
        {
            get { return getHomepage("CALURI_1"); }
            set { setHomepage("CALURI_1", value); }
        }

        public string CalendarRequestURI
        {
            get { return getHomepage("CALADRURI_1"); }
            set { setHomepage("CALADRURI_1", value); }
        }

        /// <summary>
        /// Returns the URL of the first homepage with exactly this purpose, or an empty string.
        /// </summary>
        private string getHomepage(string purpose)
        {
            foreach (IContactHomepage homepage in URIs)
            {
                if (homepage.Purpose == purpose)
                {
                    return homepage.Url;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Updates the last homepage with the purpose. Otherwise it adds a new one, created without
        /// the primary flag that the telephone and email helpers pass.
        /// </summary>
        private void setHomepage(string purpose, string url)
        {
            IContactHomepage existing = null;
            foreach (IContactHomepage homepage in URIs)
            {
                if (homepage.Purpose == purpose)
                {
                    existing = homepage;
                }
            }
            if (existing == null)
            {
                URIs.Add(new MailClient.Contact.ContactHomepage(url, purpose, string.Empty));
            }
            else
            {
                existing.Url = url;
            }
        }
        #endregion

        /// <summary>
        /// Makes up to three passes over the emails: the first one flagged primary, else the first
        /// whose purpose group is WORK, else simply the first. It returns null only when the
        /// contact has no emails.
        /// </summary>
        public IContactEmail PrimaryEmail
        {
            get
            {
                foreach (IContactEmail email in Emails)
                {
                    if (email.IsPrimary)
                        return email;
                }
                foreach (IContactEmail email in Emails)
                {
                    // The WORK group covers purposes such as WORK_1 and a bare WORK. This
                    // comparison is case-sensitive, unlike getURLsByGroup.
                    if (getGroupFromPurpose(email.Purpose) == "WORK")
                        return email;
                }
                foreach (IContactEmail email in Emails)
                {
                    return email;
                }
                return null;
            }
        }

        /// <summary>
        /// Deferred iterator: URIs is read only when the result is enumerated, and the group
        /// comparison ignores case.
        /// </summary>
        protected IEnumerable<IContactHomepage> getURLsByGroup(string group)
        {
            foreach (IContactHomepage homepage in URIs)
            {
                if (getGroupFromPurpose(homepage.Purpose).Equals(group, StringComparison.InvariantCultureIgnoreCase))
                {
                    yield return homepage;
                }
            }
        }

        /// <summary>
        /// Cuts the purpose at its last underscore: WORK_1 gives WORK, CALADRURI_1 gives CALADRURI,
        /// and A_B_2 gives A_B. A purpose without an underscore is returned whole. The purpose must
        /// not be null, since LastIndexOf is called on it.
        /// </summary>
        protected static string getGroupFromPurpose(string purpose)
        {
            int i = purpose.LastIndexOf('_');
            if (i != -1)
            {
                purpose = purpose.Substring(0, i);
            }
            return purpose;
        }
        #region static helper methods

        /// <summary>
        /// Loads the record by id, then builds the item through its folder's ContactItems, so the
        /// item is bound to that folder. It returns null when no record has the id.
        /// </summary>
        public static IContact FindContactById(ulong id)
        {
            IContactRepositoryItem repositoryItem = RepositoryFactory.ContactRepository.FindByOid(id);
            if (repositoryItem != null)
            {
                Folder folder = Folder.GetFolderObjectByOid(repositoryItem.FolderId);
                return folder.ContactItems.CreateItemObject(repositoryItem);
            }
            return null;
        }

        /// <summary>
        /// The id belongs to a messenger entry. The repository finds the owning contact, and that
        /// contact's messengers are scanned for the matching Oid. It returns null when either step
        /// finds nothing.
        /// </summary>
        public static IContactIM FindContactIMById(ulong id)
        {
            IContactRepositoryItem repositoryItem = RepositoryFactory.ContactRepository.FindContactByIMId(id);
            if (repositoryItem != null)
            {
                ContactItem item = Folder.GetFolderObjectByOid(repositoryItem.FolderId).ContactItems.CreateItemObject(repositoryItem);
                foreach (ContactIM im in item.InstantMessengers)
                {
                    if (im.dataObject.Oid == id)
                    {
                        return im;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns at the first yielded match. The repository query still runs in full once,
        /// because FindContactIMBySpecificUin copies its results into a list before yielding
        /// anything.
        /// </summary>
        public static bool IsUinInContactList(string uin)
        {
            foreach (ContactIM result in FindContactIMBySpecificUin(uin))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Deferred: nothing runs until enumeration starts. Null records are skipped, and only
        /// messengers whose SpecificUin equals uin exactly are yielded, even from contacts the
        /// repository returned.
        /// </summary>
        public static IEnumerable<ContactIM> FindContactIMBySpecificUin(string uin)
        {
            List<IContactRepositoryItem> foundContacts = new List<IContactRepositoryItem>(RepositoryFactory.ContactRepository.FindContactBySpecificUin(uin));
            foreach (IContactRepositoryItem repositoryItem in foundContacts)
            {
                if (repositoryItem != null)
                {
                    ContactItem item = Folder.GetFolderObjectByOid(repositoryItem.FolderId).ContactItems.CreateItemObject(repositoryItem);
                    foreach (ContactIM im in item.InstantMessengers)
                    {
                        if (im.SpecificUin == uin)
                        {
                            yield return im;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a filtered folder over all items where the field "address" equals the given
        /// email, and yields its contact items. Because this is an iterator, the folder is created
        /// only when enumeration starts, and again on each new enumeration.
        /// </summary>
        public static IEnumerable<ContactItem> FindContactByEmail(string email)
        {
            Folder searchFolder = Folder.AllItems.CreateFilteredFolder(
                new QueryDefinition(
                    new FieldQuery("address", email, FieldQuery.QueryMatchType.Equal)
                    )
                );
            foreach (ContactItem contact in searchFolder.ContactItems)
            {
                yield return contact;
            }
        }
        #endregion
    }
}
