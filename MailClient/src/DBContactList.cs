/*
 * Stores a contact list in a relational database and presents it as a ContactList identified by
 * the list's primary key. AddContact writes a contact and its e-mail, homepage, telephone and
 * address rows in one transaction, then builds a DBContact from the new row ids. DeleteContact
 * removes those rows the same way. Both raise the list's events after the database work.
 * DBContactEnumerator reads the Contacts rows of the list, optionally limited to the children of
 * one contact or by a Query converted to SQL, and loads each row's detail tables. The contactList
 * dictionary is shared by adding, deleting and enumerating so that each contact id maps to one
 * DBContact instance; wherever both locks are taken, instanceLock comes before
 * dbContactManipulationLock.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MailClient.Data.QueryObjects;
using System.Data;
using MailClient.Db;
using MailClient.Storage;
using MailClient.Mail;

namespace MailClient
{
    /// <summary>
    /// Implements database storage of a contact list.
    /// </summary>
    public class DBContactList : ContactList
    {
        /// <summary>
        /// Primary key of the list's row; every query here filters Contacts by "listId" equal to
        /// this value.
        /// </summary>
        private int id;

        /// <summary>
        /// Raised when the contact is inserted to list.
        /// </summary>
        public override event EventHandler<ItemEventArgs<Contact>> NewItems;

        /// <summary>
        /// Raised when the contact is removed from the list.
        /// </summary>
        public override event EventHandler<ItemEventArgs<Contact>> RemoveItems;
        /// <summary>
        /// Raised by CaptionChangedInternal with the contact whose displayed data changed.
        /// </summary>
        public override event EventHandler<ItemEventArgs<Contact>> RefreshItems;

        /// <summary>
        /// Database Id of the contact list (primary key).
        /// </summary>
        public int Id
        {
            get
            {
                return id;
            }
        }

        /// <summary>
        /// Retrieves the contact count of the contact list.
        /// </summary>
        public override int Count
        {
            get
            {
                // Counts rows in the database on each call, not the cached contacts, so it
                // includes contacts never enumerated through this list.
                string query = string.Format("select count(*) from \"Contacts\" where \"listId\"={0}", id);
                return Convert.ToInt32(Database.Instance.CommandScalar(query));
            }
        }

        /// <summary>
        /// Initializes database based contact list.
        /// </summary>
        /// <param name="id">Primary key of the contact list.</param>
        public DBContactList(int id)
        {
            // No database access happens here, and the id is not checked against the stored lists.
            this.id = id;
        }

        /// <summary>
        /// Cache of contacts loaded or added through this list, keyed by contact id.
        /// </summary>
        private Dictionary<int, DBContact> contactList = new Dictionary<int, DBContact>();
        /// <summary>
        /// Second lock guarding contactList. AddContact and DBContactEnumerator.MoveNext both take
        /// it after instanceLock, and keeping that same order in both places keeps them from
        /// waiting on each other in opposite order.
        /// </summary>
        private Object dbContactManipulationLock = new Object();

        /// <summary>
        /// Adds the contact to contact list.
        /// </summary>
        /// <param name="contact">Filled contact instance to store in contact list.</param>
        public override void AddContact(Contact contact)
        {
            // Both locks are held across the database writes and the NewItems handlers, so an
            // enumerator of this list on another thread cannot touch the cache until the contact
            // has been stored and announced.
            lock (this.instanceLock)
            {
                lock (this.dbContactManipulationLock)
                {
                    DBContact dbContact;
                    int contactId;

                    // A parent that is missing or is not a DBContact is stored as parentId 0.
                    int parentId = 0;
                    if (contact.Parent != null && contact.Parent is DBContact)
                    {
                        parentId = ((DBContact)contact.Parent).Id;
                    }

                    // These lists collect the detail entries together with their new database ids,
                    // to hand to the DBContact built after commit.
                    List<DBContact.DBContactEmail> email = new List<DBContact.DBContactEmail>();
                    List<DBContact.DBContactHomepage> homepages = new List<DBContact.DBContactHomepage>();
                    List<DBContact.DBContactTelephone> telephones = new List<DBContact.DBContactTelephone>();
                    List<DBContact.DBContactAddress> addresses = new List<DBContact.DBContactAddress>();

                    // Each language is followed by a '\0' terminator, e.g. ["en","de"] becomes
                    // "en\0de\0" and no languages give "". MoveNext splits on '\0' and drops empty
                    // entries to get the list back.
                    string languageList = "";
                    foreach (string language in contact.LanguageList)
                    {
                        languageList += language + '\0';
                    }

                    using (IDbConnection connection = Database.Instance.GetOpenedConnection(true))
                    {
                        using (IDbTransaction trans = connection.BeginTransaction())
                        {
                            // Numeric and enum fields are passed as decimal strings,
                            // ListSubscribed as "1" or "0" (MoveNext reads only 1 as true),
                            // Comment and Description as UTF-8 bytes, and a null ImageData as an
                            // empty array. The returned key of the new Contacts row becomes the
                            // contactId of every detail row below.
                            contactId = (int)Database.Instance.InsertWithId(connection, "Contacts", new DatabaseParameter[] { new DatabaseParameter("listId",this.id.ToString() ),
                            new DatabaseParameter("parentId", parentId.ToString()), 
                            new DatabaseParameter("type", ((int)contact.Type).ToString()), 
                            new DatabaseParameter("commonName", contact.CommonName), 
                            new DatabaseParameter("givenName", contact.GivenName), 
                            new DatabaseParameter("surname", contact.Surname), 
                            new DatabaseParameter("middleName", contact.MiddleName), 
                            new DatabaseParameter("prefix", contact.Prefix), 
                            new DatabaseParameter("suffix", contact.Suffix), 
                            new DatabaseParameter("pureName", contact.PureName), 
                            new DatabaseParameter("nameShowOrder", ((int)contact.NameShowOrder).ToString()), 
                            new DatabaseParameter("alias", contact.Alias), 
                            new DatabaseParameter("commonNameMIME", contact.CommonNameMIME), 
                            new DatabaseParameter("listSubscribe", contact.ListSubscribe),
                            new DatabaseParameter("listUnsubscribe", contact.ListUnsubscribe),
                            new DatabaseParameter("listHelp", contact.ListHelp),
                            new DatabaseParameter("listSubscribed", contact.ListSubscribed ? "1" : "0"),
                            new DatabaseParameter("comment", new UTF8Encoding().GetBytes(contact.Comment)),
                            new DatabaseParameter("description", new UTF8Encoding().GetBytes(contact.Description)),
                            new DatabaseParameter("organization",contact.Organization),
                            new DatabaseParameter("title",contact.Title),
                            new DatabaseParameter("languageList",languageList),
                            new DatabaseParameter("pGPBin",contact.PGPBin)
                            ,
                            new DatabaseParameter("image",contact.ImageData ?? new byte[]{})
                            });

                            // The address is stored in encoded form, which EmailsFromDB parses
                            // back with MailAddress.FromEncoded. The in-memory entry starts with
                            // no owning contact, because the DBContact does not exist yet.
                            foreach (Contact.ContactEmail em in contact.Emails)
                            {
                                int emId = (int)Database.Instance.InsertWithId(connection, "ContactEmails", new DatabaseParameter[] { 
                                    new DatabaseParameter("contactId", contactId.ToString()), 
                                    new DatabaseParameter("email", em.Email.ToEncodedString()), 
                                    new DatabaseParameter("purpose", em.Purpose), 
                                    new DatabaseParameter("description", em.Description) });
                                email.Add(new DBContact.DBContactEmail(emId, null, em.Email, em.Purpose, em.Description));
                            }

                            // Homepages, telephones and addresses follow the same pattern: insert
                            // with the new contactId and keep the returned row id in the in-memory
                            // entry.
                            foreach (Contact.ContactHomepage hp in contact.HomePages)
                            {
                                int hpId = (int)Database.Instance.InsertWithId(connection, "ContactHomepages", new DatabaseParameter[] { 
                                    new DatabaseParameter("contactId", contactId.ToString()), 
                                    new DatabaseParameter("url", hp.Url), 
                                    new DatabaseParameter("purpose", hp.Purpose), 
                                    new DatabaseParameter("description", hp.Description) });
                                homepages.Add(new DBContact.DBContactHomepage(hpId, hp.Url, hp.Purpose, hp.Description));
                            }

                            foreach (Contact.ContactTelephone tel in contact.Telephones)
                            {
                                int telId = (int)Database.Instance.InsertWithId(connection, "ContactTelephones", new DatabaseParameter[] { 
                                    new DatabaseParameter("contactId", contactId.ToString()), 
                                    new DatabaseParameter("prefix", tel.Prefix), 
                                    new DatabaseParameter("telephone", tel.Telephone), 
                                    new DatabaseParameter("suffix", tel.Suffix), 
                                    new DatabaseParameter("purpose", tel.Purpose), 
                                    new DatabaseParameter("description", tel.Description) });
                                telephones.Add(new DBContact.DBContactTelephone(telId, tel.Prefix, tel.Telephone, tel.Suffix, tel.Purpose, tel.Description));
                            }

                            foreach (Contact.ContactAddress ad in contact.Addresses)
                            {
                                int adId = (int)Database.Instance.InsertWithId(connection, "ContactAddresses", new DatabaseParameter[] { 
                                    new DatabaseParameter("contactId", contactId.ToString()), 
                                    new DatabaseParameter("mailingName", ad.MailingName), 
                                    new DatabaseParameter("street", ad.Street), 
                                    new DatabaseParameter("streetNumber", ad.StreetNumber), 
                                    new DatabaseParameter("city", ad.City), 
                                    new DatabaseParameter("county", ad.County), 
                                    new DatabaseParameter("country", ad.Country), 
                                    new DatabaseParameter("zip", ad.Zip), 
                                    new DatabaseParameter("purpose", ad.Purpose), 
                                    new DatabaseParameter("description", ad.Description) });
                                addresses.Add(new DBContact.DBContactAddress(adId, ad.MailingName, ad.Street, ad.StreetNumber, ad.City, ad.County, ad.Country, ad.Zip, ad.Purpose, ad.Description));
                            }

                            // The detail inserts share this transaction with the Contacts row. If
                            // any insert throws, Commit is skipped and no DBContact is built,
                            // cached or announced.
                            trans.Commit();
                        }
                    }
                    // The DBContact is built from the caller's values plus the new ids. Parent is
                    // the caller's original parent object even when it was stored as 0.
                    dbContact = new DBContact(contactId, this, contact.Parent, contact.Type, contact.CommonName, contact.GivenName, contact.Surname, contact.MiddleName, contact.Prefix, contact.Suffix, contact.NameShowOrder, contact.Alias,
                        contact.CommonNameMIME, email, contact.ListSubscribe, contact.ListUnsubscribe, contact.ListHelp, contact.ListSubscribed, homepages, telephones, addresses, contact.Comment, contact.Description,
                        contact.Organization, contact.Title, contact.LanguageList, contact.PGPBin, contact.ImageData);

                    // Each e-mail entry gets its reference to the owning contact here, since it
                    // could not be passed when the entries were created.
                    foreach (DBContact.DBContactEmail emailIn in dbContact.Emails)
                    {
                        emailIn.contact = dbContact;
                    }
                    // The id is cached as null while NewItems runs. An enumerator reading this row
                    // from inside a handler finds the key, sees null and skips the row instead of
                    // building a second instance.
                    this.contactList[dbContact.Id] = null;

                    if (NewItems != null)
                    {
                        NewItems(this, new ItemEventArgs<Contact>(dbContact));
                    }
                    // Only after the handlers return does the cache hold the real instance that
                    // later enumerations reuse.
                    this.contactList[dbContact.Id] = dbContact;
                }
            }
        }

        /// <summary>
        /// Gets the enumerator of contacts from list.
        /// </summary>
        /// <param name="query">The query with filter of contacts.</param>
        public override IEnumerator<Contact> GetContactEnumerator(Query query)
        {
            // A null query enumerates every contact of the list with no extra filter.
            if (query == null)
            {
                return new DBContactEnumerator(this);
            }
            else
            {
                return new DBContactEnumerator(this, query);
            }
        }

        /// <summary>
        /// Removes the contact from list.
        /// </summary>
        /// <param name="contact">Contact instance to be removed.</param>
        public override void DeleteContact(Contact contact)
        {
            lock (this.instanceLock)
            {
                // Only contacts created by this class can be deleted, and only from the list whose
                // Id matches. Anything else throws ArgumentException before the database is
                // touched.
                DBContact dbContact = contact as DBContact;

                if (dbContact == null)
                {
                    throw new ArgumentException("The deleted contact isn't DBContact.");
                }
                if (dbContact.List.Id != id)
                {
                    throw new ArgumentException("The contact is not from this list.");
                }

                using (IDbConnection connection = Database.Instance.GetOpenedConnection(true))
                {
                    using (IDbTransaction trans = connection.BeginTransaction())
                    {
                        // Detail rows are deleted before the Contacts row they refer to, and all
                        // five deletes are committed together.
                        Database.Instance.CommandNonQuery(connection, "delete from \"ContactEmails\" where \"contactId\"=" + dbContact.Id);
                        Database.Instance.CommandNonQuery(connection, "delete from \"ContactHomepages\" where \"contactId\"=" + dbContact.Id);
                        Database.Instance.CommandNonQuery(connection, "delete from \"ContactTelephones\" where \"contactId\"=" + dbContact.Id);
                        Database.Instance.CommandNonQuery(connection, "delete from \"ContactAddresses\" where \"contactId\"=" + dbContact.Id);
                        Database.Instance.CommandNonQuery(connection, "delete from \"Contacts\" where \"id\"=" + dbContact.Id);
                        trans.Commit();
                    }

                }
                // The cache entry is dropped only after commit, so an exception during the deletes
                // leaves the cached instance in place. RemoveItems is raised last, with the
                // removed instance.
                contactList.Remove(dbContact.Id);
                dbContact.Update();
                if (RemoveItems != null)
                {
                    RemoveItems(this, new ItemEventArgs<Contact>(dbContact));
                }
            }
        }

        /// <summary>
        /// Raises RefreshItems for a contact of this list. It takes no lock and does nothing when
        /// no handler is attached.
        /// </summary>
        public void CaptionChangedInternal(DBContact contact)
        {
            if (RefreshItems != null)
            {
                RefreshItems(this, new ItemEventArgs<Contact>(contact));
            }
        }

        /// <summary>
        /// Contact enumerator from DB.
        /// </summary>
        public class DBContactEnumerator : IEnumerator<Contact>
        {
            /// <summary>
            /// The list whose Contacts rows are read; its id is used in the where clause and its
            /// cache and locks are used in MoveNext.
            /// </summary>
            private DBContactList enumeratedContactList;
            /// <summary>
            /// Set only by the child-contact constructor; when set, Reset adds a parentId filter
            /// and MoveNext uses it as the parent of every row.
            /// </summary>
            private DBContact enumeratedContact;

            private IDataReader contacts;
            private DBContact current;
            /// <summary>
            /// Either null or a ready-made " and (...)" suffix for the where clause.
            /// </summary>
            private string query;

            /// <summary>
            /// Enumerates only the direct children of a contact, meaning rows of its list whose
            /// parentId equals the contact's Id. Every constructor ends with Reset, so the reader
            /// is open and before the first row when construction returns.
            /// </summary>
            public DBContactEnumerator(DBContact enumeratedContact)
            {
                this.enumeratedContact = enumeratedContact;
                this.enumeratedContactList = enumeratedContact.List;
                Reset();
            }

            public DBContactEnumerator(DBContactList enumeratedContactList)
            {
                this.enumeratedContactList = enumeratedContactList;
                Reset();
            }

            public DBContactEnumerator(DBContactList enumeratedContactList, Query query)
            {
                this.enumeratedContactList = enumeratedContactList;

                // The Query is converted to a SQL condition and wrapped as a suffix, e.g. "\"id\"
                // in (3,7)" becomes " and (\"id\" in (3,7))", which Reset appends to the where
                // clause. An empty conversion adds nothing.
                this.query = QueryToSql(query);
                if (!string.IsNullOrEmpty(this.query))
                {
                    this.query = " and (" + this.query + ")";
                }

                Reset();
            }

            /// <summary>
            /// The finalizer only releases the data reader; calling Dispose first suppresses it.
            /// </summary>
            ~DBContactEnumerator()
            {
                Dispose();
            }
            public void Dispose()
            {
                if (contacts != null)
                {
                    contacts.Dispose();
                    // Clearing the field makes a second Dispose call skip the reader.
                    contacts = null;
                }
                GC.SuppressFinalize(this);
            }

            public Contact Current
            {
                // Null before the first MoveNext, after Reset, and after MoveNext returns false.
                get { return current; }
            }

            object System.Collections.IEnumerator.Current
            {
                get { return Current; }
            }

            public void Reset()
            {
                // The column order here fixes the ordinal indices read in MoveNext, e.g. 0 is id,
                // 2 parentId, 16 listSubscribed and 21 languageList. Adding or moving a column
                // means changing those indices.
                string command = string.Format("select \"id\", \"listId\", \"parentId\", \"type\", \"commonName\", \"givenName\", \"surname\", \"middleName\", \"prefix\",\"suffix\", \"nameShowOrder\", \"alias\", \"commonNameMIME\", \"listSubscribe\", \"listUnsubscribe\", \"listHelp\", \"listSubscribed\", \"comment\",\"description\", \"organization\", \"title\", \"languageList\",\"pGPBin\", \"image\" from \"Contacts\" where \"listId\"={0}", enumeratedContactList.id);
                if (enumeratedContact != null)
                {
                    command += " and \"parentId\"=" + enumeratedContact.Id;
                }
                if (!string.IsNullOrEmpty(query))
                {
                    command += query;
                }
                // The previous reader is disposed first, so repeated Reset calls leave only one
                // reader open.
                if (contacts != null)
                {
                    contacts.Dispose();
                }
                contacts = Database.Instance.CommandQuery(command);
                current = null;
            }

            public bool MoveNext()
            {
                // Advances the reader opened by Reset. The locks are taken per row, not for the
                // whole enumeration.
                if (contacts.Read())
                {
                    lock (enumeratedContactList.instanceLock)
                    {
                        lock (enumeratedContactList.dbContactManipulationLock)
                        {
                            // A contact already in the cache is returned as that same instance, so
                            // changes made through it are seen by every enumeration of the list.
                            // Only ids not yet cached are built from the row.
                            if (!enumeratedContactList.contactList.ContainsKey(contacts.GetInt32(0)))
                            {
                                // NULL binary columns become empty arrays.
                                byte[] photo = contacts.IsDBNull(12) ? new byte[0] : contacts[12] as byte[];
                                byte[] image = contacts.IsDBNull(22) ? new byte[0] : contacts[22] as byte[];
                                byte[] pGPBin = contacts.IsDBNull(23) ? new byte[0] : contacts[23] as byte[];
                                byte[] comment = contacts.IsDBNull(17) ? new byte[0] : contacts[17] as byte[];
                                byte[] description = contacts.IsDBNull(18) ? new byte[0] : contacts[18] as byte[];
                                List<string> languageList;
                                if (!contacts.IsDBNull(21))
                                {
                                    // Empty elements from the trailing terminator or a stored ""
                                    // are dropped.
                                    languageList = new List<string>(contacts.GetString(21).Split(new char[] { '\0' }, StringSplitOptions.RemoveEmptyEntries));
                                }
                                else
                                {
                                    languageList = new List<string>();
                                }


                                // A NULL id becomes 0. Other NULL columns below become empty
                                // strings, enum value 0 or false.
                                int key = contacts.IsDBNull(0) ? 0 : contacts.GetInt32(0);
                                // Enumerating the whole list, the parent is the cached contact of
                                // the stored parentId, or null when it is not loaded.
                                DBContact parent = enumeratedContact;
                                if (parent == null && !contacts.IsDBNull(2))
                                {
                                    enumeratedContactList.contactList.TryGetValue(contacts.GetInt32(2), out parent);
                                }
                                // listSubscribed is true only for the stored value 1. Comment and
                                // description are decoded from UTF-8, matching how AddContact
                                // writes them. Each detail list costs one extra query for this
                                // contact id.
                                current = new DBContact(key, enumeratedContactList, parent, contacts.IsDBNull(3) ? 0 : (Contact.ContactType)contacts.GetInt32(3), contacts.IsDBNull(4) ? string.Empty : contacts.GetString(4),
                                contacts.IsDBNull(5) ? string.Empty : contacts.GetString(5), contacts.IsDBNull(6) ? string.Empty : contacts.GetString(6), contacts.IsDBNull(7) ? string.Empty : contacts.GetString(7), contacts.IsDBNull(8) ? string.Empty : contacts.GetString(8), contacts.IsDBNull(9) ? string.Empty : contacts.GetString(9),
                                contacts.IsDBNull(10) ? 0 : (Contact.ShowOrder)contacts.GetInt32(10), contacts.IsDBNull(11) ? string.Empty : contacts.GetString(11), photo, EmailsFromDB(key, current), contacts.IsDBNull(13) ? string.Empty : contacts.GetString(13),
                                contacts.IsDBNull(14) ? string.Empty : contacts.GetString(14), contacts.IsDBNull(15) ? string.Empty : contacts.GetString(15), contacts.IsDBNull(16) ? false : contacts.GetInt32(16) == 1, HomepagesFromDB(key), TelephonesFromDB(key), AddressesFromDB(key), Encoding.UTF8.GetString(comment), Encoding.UTF8.GetString(description), contacts.IsDBNull(19) ? string.Empty : contacts.GetString(19), contacts.IsDBNull(20) ? string.Empty : contacts.GetString(20),
                                languageList, image, pGPBin);
                                // current still held the previous row's contact, or null, when
                                // EmailsFromDB ran, so each e-mail's owner is set here to the new
                                // instance.
                                foreach (DBContact.DBContactEmail email in current.Emails)
                                {
                                    email.contact = current;
                                }
                                // Caching the new instance lets later enumerations, and the parent
                                // lookup of following rows, return it.
                                enumeratedContactList.contactList[current.Id] = current;

                            }
                            else
                            {
                                current = enumeratedContactList.contactList[contacts.IsDBNull(0) ? 0 : contacts.GetInt32(0)];
                                // The cache may hold null for a contact that is just being added, so skip to the next one.
                                if (current == null)
                                {
                                    // The recursive call reads the next row while still holding
                                    // both locks, which the same thread may take again. Each
                                    // skipped row adds one call level.
                                    return MoveNext();
                                }
                            }
                        }
                    }
                    return true;
                }
                // After the last row, current returns to null. The reader stays open until Reset
                // or Dispose.
                current = null;
                return false;
            }

            /// <summary>
            /// select * makes the ordinals follow the table's column order: 0 is the row id and 2
            /// to 4 are email, purpose and description, while ordinal 1 is not read. A NULL address
            /// becomes an empty string converted to MailAddress.
            /// </summary>
            private List<DBContact.DBContactEmail> EmailsFromDB(int id, DBContact contact)
            {
                List<DBContact.DBContactEmail> emails = new List<DBContact.DBContactEmail>();
                using (IDataReader mails = Database.Instance.CommandQuery(string.Format("select * from \"ContactEmails\" where \"contactId\" = {0}", id)))
                {
                    while (mails.Read())
                    {
                        emails.Add(new DBContact.DBContactEmail(mails.GetInt32(0), contact, mails.IsDBNull(2) ? (MailAddress)string.Empty : MailAddress.FromEncoded(mails.GetString(2)), mails.IsDBNull(3) ? string.Empty : mails.GetString(3), mails.IsDBNull(4) ? string.Empty : mails.GetString(4)));
                    }
                }
                return emails;
            }

            /// <summary>
            /// Ordinal 0 is the row id (0 when NULL) and 2 to 4 are url, purpose and description,
            /// each "" when NULL; ordinal 1 is skipped as for e-mails.
            /// </summary>
            private List<DBContact.DBContactHomepage> HomepagesFromDB(int id)
            {
                List<DBContact.DBContactHomepage> homepages = new List<DBContact.DBContactHomepage>();
                using (IDataReader pages = Database.Instance.CommandQuery(string.Format("select * from \"ContactHomepages\" where \"contactId\" = {0}", id)))
                {
                    while (pages.Read())
                    {
                        homepages.Add(new DBContact.DBContactHomepage(pages.IsDBNull(0) ? 0 : pages.GetInt32(0), pages.IsDBNull(2) ? string.Empty : pages.GetString(2), pages.IsDBNull(3) ? string.Empty : pages.GetString(3), pages.IsDBNull(4) ? string.Empty : pages.GetString(4)));
                    }
                }
                return homepages;
            }

            /// <summary>
            /// Ordinals 2 to 6 map to prefix, telephone, suffix, purpose and description, with NULL
            /// read as "".
            /// </summary>
            private List<DBContact.DBContactTelephone> TelephonesFromDB(int id)
            {
                List<DBContact.DBContactTelephone> telephones = new List<DBContact.DBContactTelephone>();
                using (IDataReader phones = Database.Instance.CommandQuery(string.Format("select * from \"ContactTelephones\" where \"contactId\" = {0}", id)))
                {
                    while (phones.Read())
                    {
                        telephones.Add(new DBContact.DBContactTelephone(phones.IsDBNull(0) ? 0 : phones.GetInt32(0), phones.IsDBNull(2) ? string.Empty : phones.GetString(2), phones.IsDBNull(3) ? string.Empty : phones.GetString(3), phones.IsDBNull(4) ? string.Empty : phones.GetString(4), phones.IsDBNull(5) ? string.Empty : phones.GetString(5), phones.IsDBNull(6) ? string.Empty : phones.GetString(6)));
                    }
                }
                return telephones;
            }

            /// <summary>
            /// Ordinals 2 to 10 map to mailingName, street, streetNumber, city, county, country,
            /// zip, purpose and description, with NULL read as "".
            /// </summary>
            private List<DBContact.DBContactAddress> AddressesFromDB(int id)
            {
                List<DBContact.DBContactAddress> addresses = new List<DBContact.DBContactAddress>();
                using (IDataReader addrs = Database.Instance.CommandQuery(string.Format("select * from \"ContactAddresses\" where \"contactId\" = {0}", id)))
                {
                    while (addrs.Read())
                    {
                        addresses.Add(new DBContact.DBContactAddress(addrs.IsDBNull(0) ? 0 : addrs.GetInt32(0), addrs.IsDBNull(2) ? string.Empty : addrs.GetString(2), addrs.IsDBNull(3) ? string.Empty : addrs.GetString(3), addrs.IsDBNull(4) ? string.Empty : addrs.GetString(4), addrs.IsDBNull(5) ? string.Empty : addrs.GetString(5), addrs.IsDBNull(6) ? string.Empty : addrs.GetString(6), addrs.IsDBNull(7) ? string.Empty : addrs.GetString(7), addrs.IsDBNull(8) ? string.Empty : addrs.GetString(8), addrs.IsDBNull(9) ? string.Empty : addrs.GetString(9), addrs.IsDBNull(10) ? string.Empty : addrs.GetString(10)));
                    }
                }
                return addresses;
            }

            private static String QueryToSql(Query query)
            {
                // Hands CustomQueryProcessor to the converter as the hook for special conditions,
                // with no context object.
                return MailClient.Data.QueryObjects.Db.QueryProcessor.ConvertQuery(query, CustomQueryProcessor, null);
            }

            /// <summary>
            /// Handles only a FieldQuery named "address", which has no column in Contacts. The
            /// matching contact ids are first looked up in ContactEmails, and the condition becomes
            /// an id list. Returns true with the SQL in processedQuery when handled, otherwise
            /// false and null.
            /// </summary>
            static private bool CustomQueryProcessor(QueryCondition query, object context, out string processedQuery)
            {
                FieldQuery fieldQuery = query as FieldQuery;
                if (fieldQuery != null)
                {
                    if (fieldQuery.Name == "address")
                    {
                        string extOperator;
                        string textValue;

                        string subQuery;
                        List<Int64> ids = new List<Int64>();

                        extOperator = Data.QueryObjects.Db.QueryProcessor.GetQueryOperator(fieldQuery);
                        textValue = (fieldQuery.Value as string);

                        // The operator comes from the field query, and the value is passed through
                        // EscapeString inside single quotes. The subquery runs while the
                        // enumerator is constructed, so later Reset calls reuse the same id list.
                        subQuery = "SELECT \"contactId\" from \"ContactEmails\" WHERE \"email\"" + extOperator + "'" + Database.Instance.EscapeString(textValue) + "'";

                        using (IDataReader results = Database.Instance.CommandQuery(subQuery))
                        {
                            while (results.Read())
                            {
                                ids.Add(results.GetInt32(0));
                            }
                        }

                        if (ids.Count > 0)
                        {
                            // The capacity is only a starting size; the builder grows as needed.
                            StringBuilder sb = new StringBuilder(ids.Count * 2);
                            sb.Append("\"id\" in (");

                            foreach (Int64 id in ids)
                            {
                                sb.AppendFormat("{0},", id.ToString());
                            }

                            // Each id was appended with a trailing comma, e.g. ids 3 and 7 give
                            // "\"id\" in (3,7,". Removing that last comma before the closing
                            // parenthesis yields "\"id\" in (3,7)".
                            sb.Remove(sb.Length - 1, 1);

                            sb.Append(')');

                            processedQuery = sb.ToString();
                        }
                        else
                        {
                            // No matching e-mail gives a condition that matches no contact.
                            processedQuery = "1=0";
                        }
                        return true;
                    }
                }

                processedQuery = null;
                return false;
            }
        }


    }
}
