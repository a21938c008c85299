/*
 * Defines a fixed set of ascending sort keys for contact queries, each a SortField that pairs a
 * field name with the SQL expression the database orders by. Plain text columns are wrapped in
 * lower() so ordering ignores letter case, while gender, dates and timestamps pass only the column
 * name. Values kept in child tables (telephones, emails, addresses, IM accounts, homepages,
 * categories) are fetched with correlated subqueries keyed on "ContactItems"."id" and a purpose or
 * type filter. Those subqueries are wrapped in COALESCE(...,'') so a contact without the entry
 * sorts as an empty string. Folder and Category also hand SortField a localization member taken
 * from the folder and category sort classes.
 */
using MailClient.Storage.Query;
using MailClient.Contact;
using MailClient.Storage.Application.Folders;

namespace MailClient.Storage.Application.Contact
{
	/// <summary>
	/// Holds no state besides these static readonly fields, so every caller shares the same
	/// SortField instances; the initializers run in textual order the first time the class is
	/// touched, which is also when the IMType and category-type numbers below are baked into the
	/// SQL text.
	/// </summary>
	public static class ContactSort
	{
        /// <summary>
        /// Gender and Birthday pass only the field name and no SQL expression, so no lower() case
        /// folding is requested for them.
        /// </summary>
        public static readonly SortField Gender = new SortField("gender", SortField.SortOrder.Ascending);
	    public static readonly SortField Birthday = new SortField("birthday", SortField.SortOrder.Ascending);
	    /// <summary>
	    /// The identifier is double-quoted inside lower() and the whole expression is
	    /// parenthesized, so it can be placed into an ORDER BY as one term; for example "Smith" and
	    /// "smith" both become "smith" and sort together.
	    /// </summary>
	    public static readonly SortField Salutation = new SortField("salutation", "(lower(\"salutation\"))", SortField.SortOrder.Ascending);
	    public static readonly SortField FirstName = new SortField("firstName", "(lower(\"firstName\"))", SortField.SortOrder.Ascending);
	    public static readonly SortField MiddleName = new SortField("middleName", "(lower(\"middleName\"))", SortField.SortOrder.Ascending);
	    public static readonly SortField LastName = new SortField("lastName", "(lower(\"lastName\"))", SortField.SortOrder.Ascending);
	    public static readonly SortField Suffix = new SortField("suffix", "(lower(\"suffix\"))", SortField.SortOrder.Ascending);
	    /// <summary>
	    /// DisplayName here is the contact row's own displayName column, not the per-email
	    /// displayName that the Email*DisplayAs fields read from ContactEmails.
	    /// </summary>
	    public static readonly SortField DisplayName = new SortField("displayName", "(lower(\"displayName\"))", SortField.SortOrder.Ascending);
	    public static readonly SortField NickName = new SortField("nickName", "(lower(\"nickName\"))", SortField.SortOrder.Ascending);
	    public static readonly SortField Initials = new SortField("initials", "(lower(\"initials\"))", SortField.SortOrder.Ascending);
	    public static readonly SortField FileAs = new SortField("fileAs", "(lower(\"fileAs\"))", SortField.SortOrder.Ascending);
	    public static readonly SortField ListSubscribe = new SortField("listSubscribe", "(lower(\"listSubscribe\"))", SortField.SortOrder.Ascending);
	    public static readonly SortField ListUnsubscribe = new SortField("listUnsubscribe", "(lower(\"listUnsubscribe\"))", SortField.SortOrder.Ascending);
	    public static readonly SortField ListHelp = new SortField("listHelp", "(lower(\"listHelp\"))", SortField.SortOrder.Ascending);
	    public static readonly SortField Comment = new SortField("comment", "(lower(\"comment\"))", SortField.SortOrder.Ascending);
	    public static readonly SortField Description = new SortField("description", "(lower(\"description\"))", SortField.SortOrder.Ascending);
	    public static readonly SortField Organization = new SortField("organization", "(lower(\"organization\"))", SortField.SortOrder.Ascending);
        public static readonly SortField Title = new SortField("title", "(lower(\"title\"))", SortField.SortOrder.Ascending);
        /// <summary>
        /// The member is named Languages, but both the field name and the expression use the
        /// languageList column; renaming either side alone would desynchronize them.
        /// </summary>
        public static readonly SortField Languages = new SortField("languageList", "(lower(\"languageList\"))", SortField.SortOrder.Ascending);
	    public static readonly SortField Prefix = new SortField("prefix", "(lower(\"prefix\"))", SortField.SortOrder.Ascending);
	    public static readonly SortField AssistantsName = new SortField("assistantsName", "(lower(\"assistantsName\"))", SortField.SortOrder.Ascending);
	    public static readonly SortField AssistantsPhone = new SortField("assistantsPhone", "(lower(\"assistantsPhone\"))", SortField.SortOrder.Ascending);
	    public static readonly SortField ManagersName = new SortField("managersName", "(lower(\"managersName\"))", SortField.SortOrder.Ascending);
	    public static readonly SortField ManagersPhone = new SortField("managersPhone", "(lower(\"managersPhone\"))", SortField.SortOrder.Ascending);
	    public static readonly SortField ReferredBy = new SortField("referredBy", "(lower(\"referredBy\"))", SortField.SortOrder.Ascending);
	    public static readonly SortField Spouse = new SortField("spouse", "(lower(\"spouse\"))", SortField.SortOrder.Ascending);
	    public static readonly SortField Children = new SortField("children", "(lower(\"children\"))", SortField.SortOrder.Ascending);
	    /// <summary>
	    /// Anniversary, like Birthday, has no lower() wrapper and is ordered by the column value as
	    /// stored.
	    /// </summary>
	    public static readonly SortField Anniversary = new SortField("anniversary", SortField.SortOrder.Ascending);
	    public static readonly SortField Hobbies = new SortField("hobbies", "(lower(\"hobbies\"))", SortField.SortOrder.Ascending);
	    public static readonly SortField Department = new SortField("department", "(lower(\"department\"))", SortField.SortOrder.Ascending);
	    /// <summary>
	    /// Created and Updated also pass only the column name, with no case folding.
	    /// </summary>
	    public static readonly SortField Created = new SortField("created", SortField.SortOrder.Ascending);
        public static readonly SortField Updated = new SortField("updated", SortField.SortOrder.Ascending);
        public static readonly SortField Profession = new SortField("profession", "(lower(\"profession\"))", SortField.SortOrder.Ascending);
        public static readonly SortField Office = new SortField("office", "(lower(\"office\"))", SortField.SortOrder.Ascending);
        public static readonly SortField BankAccount = new SortField("bankAccount", "(lower(\"bankAccount\"))", SortField.SortOrder.Ascending);

        /// <summary>
        /// Every phone entry uses the same field name "telephone", so only the purpose filter in
        /// the expression tells them apart. When a contact has no row with purpose 'CELL_1', the
        /// subquery yields NULL, COALESCE turns it into '', and in this ascending order such
        /// contacts come before any contact that has a number.
        /// </summary>
        public static readonly SortField MobilePhone = new SortField("telephone", "(COALESCE((SELECT lower(\"telephone\") FROM \"ContactTelephones\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"purpose\"='CELL_1'),''))", SortField.SortOrder.Ascending);
        /// <summary>
        /// WorkPhone and WorkPhone2 read the same column and differ only in the purpose value,
        /// 'WORK_1' versus 'WORK_2'; the Home pair below follows the same pattern.
        /// </summary>
        public static readonly SortField WorkPhone = new SortField("telephone", "(COALESCE((SELECT lower(\"telephone\") FROM \"ContactTelephones\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"purpose\"='WORK_1'),''))", SortField.SortOrder.Ascending);
        public static readonly SortField WorkPhone2 = new SortField("telephone", "(COALESCE((SELECT lower(\"telephone\") FROM \"ContactTelephones\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"purpose\"='WORK_2'),''))", SortField.SortOrder.Ascending);
        /// <summary>
        /// The fax entries use the purposes 'FAXWORK_1' and 'FAXHOME_1' in the same telephone
        /// table, not a separate fax table.
        /// </summary>
        public static readonly SortField Fax = new SortField("telephone", "(COALESCE((SELECT lower(\"telephone\") FROM \"ContactTelephones\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"purpose\"='FAXWORK_1'),''))", SortField.SortOrder.Ascending);
        public static readonly SortField CarPhone = new SortField("telephone", "(COALESCE((SELECT lower(\"telephone\") FROM \"ContactTelephones\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"purpose\"='CAR_1'),''))", SortField.SortOrder.Ascending);
        public static readonly SortField CompanyPhone = new SortField("telephone", "(COALESCE((SELECT lower(\"telephone\") FROM \"ContactTelephones\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"purpose\"='COMPANY_1'),''))", SortField.SortOrder.Ascending);
        public static readonly SortField HomePhone = new SortField("telephone", "(COALESCE((SELECT lower(\"telephone\") FROM \"ContactTelephones\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"purpose\"='HOME_1'),''))", SortField.SortOrder.Ascending);
        public static readonly SortField HomePhone2 = new SortField("telephone", "(COALESCE((SELECT lower(\"telephone\") FROM \"ContactTelephones\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"purpose\"='HOME_2'),''))", SortField.SortOrder.Ascending);
        public static readonly SortField HomeFax = new SortField("telephone", "(COALESCE((SELECT lower(\"telephone\") FROM \"ContactTelephones\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"purpose\"='FAXHOME_1'),''))", SortField.SortOrder.Ascending);
        public static readonly SortField OtherPhone = new SortField("telephone", "(COALESCE((SELECT lower(\"telephone\") FROM \"ContactTelephones\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"purpose\"='OTHER_1'),''))", SortField.SortOrder.Ascending);

        /// <summary>
        /// Each email slot has two sort fields that share one purpose filter: the Address variant
        /// orders by the "email" column and the DisplayAs variant orders by the email row's
        /// "displayName"; a contact without that slot sorts as ''.
        /// </summary>
        public static readonly SortField Email1Address = new SortField("email", "(COALESCE((SELECT lower(\"email\") FROM \"ContactEmails\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"purpose\"='EMAIL_1'),''))", SortField.SortOrder.Ascending);
        public static readonly SortField Email1DisplayAs = new SortField("displayName", "(COALESCE((SELECT lower(\"displayName\") FROM \"ContactEmails\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"purpose\"='EMAIL_1'),''))", SortField.SortOrder.Ascending);
        public static readonly SortField Email2Address = new SortField("email", "(COALESCE((SELECT lower(\"email\") FROM \"ContactEmails\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"purpose\"='EMAIL_2'),''))", SortField.SortOrder.Ascending);
        public static readonly SortField Email2DisplayAs = new SortField("displayName", "(COALESCE((SELECT lower(\"displayName\") FROM \"ContactEmails\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"purpose\"='EMAIL_2'),''))", SortField.SortOrder.Ascending);
        public static readonly SortField Email3Address = new SortField("email", "(COALESCE((SELECT lower(\"email\") FROM \"ContactEmails\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"purpose\"='EMAIL_3'),''))", SortField.SortOrder.Ascending);
        public static readonly SortField Email3DisplayAs = new SortField("displayName", "(COALESCE((SELECT lower(\"displayName\") FROM \"ContactEmails\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"purpose\"='EMAIL_3'),''))", SortField.SortOrder.Ascending);

        /// <summary>
        /// The address fields come in three groups of six columns, filtered by the purposes
        /// 'WORK_1', 'HOME_1' and 'OTHER_1'. Because lower() yields text, zip codes compare
        /// character by character, so '10115' sorts before '9'.
        /// </summary>
        public static readonly SortField WorkAddressMailingName = new SortField("mailingName", "(COALESCE((SELECT lower(\"mailingName\") FROM \"ContactAddresses\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"purpose\"='WORK_1'),''))", SortField.SortOrder.Ascending);
        public static readonly SortField WorkAddressStreet = new SortField("street", "(COALESCE((SELECT lower(\"street\") FROM \"ContactAddresses\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"purpose\"='WORK_1'),''))", SortField.SortOrder.Ascending);
        public static readonly SortField WorkAddressCity = new SortField("city", "(COALESCE((SELECT lower(\"city\") FROM \"ContactAddresses\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"purpose\"='WORK_1'),''))", SortField.SortOrder.Ascending);
        public static readonly SortField WorkAddressZip = new SortField("zip", "(COALESCE((SELECT lower(\"zip\") FROM \"ContactAddresses\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"purpose\"='WORK_1'),''))", SortField.SortOrder.Ascending);
        public static readonly SortField WorkAddressCounty = new SortField("county", "(COALESCE((SELECT lower(\"county\") FROM \"ContactAddresses\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"purpose\"='WORK_1'),''))", SortField.SortOrder.Ascending);
        public static readonly SortField WorkAddressCountry = new SortField("country", "(COALESCE((SELECT lower(\"country\") FROM \"ContactAddresses\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"purpose\"='WORK_1'),''))", SortField.SortOrder.Ascending);

        /// <summary>
        /// Same six columns as the work group, read from the 'HOME_1' address row.
        /// </summary>
        public static readonly SortField HomeAddressMailingName = new SortField("mailingName", "(COALESCE((SELECT lower(\"mailingName\") FROM \"ContactAddresses\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"purpose\"='HOME_1'),''))", SortField.SortOrder.Ascending);
        public static readonly SortField HomeAddressStreet = new SortField("street", "(COALESCE((SELECT lower(\"street\") FROM \"ContactAddresses\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"purpose\"='HOME_1'),''))", SortField.SortOrder.Ascending);
        public static readonly SortField HomeAddressCity = new SortField("city", "(COALESCE((SELECT lower(\"city\") FROM \"ContactAddresses\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"purpose\"='HOME_1'),''))", SortField.SortOrder.Ascending);
        public static readonly SortField HomeAddressZip = new SortField("zip", "(COALESCE((SELECT lower(\"zip\") FROM \"ContactAddresses\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"purpose\"='HOME_1'),''))", SortField.SortOrder.Ascending);
        public static readonly SortField HomeAddressCounty = new SortField("county", "(COALESCE((SELECT lower(\"county\") FROM \"ContactAddresses\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"purpose\"='HOME_1'),''))", SortField.SortOrder.Ascending);
        public static readonly SortField HomeAddressCountry = new SortField("country", "(COALESCE((SELECT lower(\"country\") FROM \"ContactAddresses\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"purpose\"='HOME_1'),''))", SortField.SortOrder.Ascending);

        /// <summary>
        /// Same six columns again, read from the 'OTHER_1' address row.
        /// </summary>
        public static readonly SortField OtherAddressMailingName = new SortField("mailingName", "(COALESCE((SELECT lower(\"mailingName\") FROM \"ContactAddresses\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"purpose\"='OTHER_1'),''))", SortField.SortOrder.Ascending);
        public static readonly SortField OtherAddressStreet = new SortField("street", "(COALESCE((SELECT lower(\"street\") FROM \"ContactAddresses\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"purpose\"='OTHER_1'),''))", SortField.SortOrder.Ascending);
        public static readonly SortField OtherAddressCity = new SortField("city", "(COALESCE((SELECT lower(\"city\") FROM \"ContactAddresses\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"purpose\"='OTHER_1'),''))", SortField.SortOrder.Ascending);
        public static readonly SortField OtherAddressZip = new SortField("zip", "(COALESCE((SELECT lower(\"zip\") FROM \"ContactAddresses\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"purpose\"='OTHER_1'),''))", SortField.SortOrder.Ascending);
        public static readonly SortField OtherAddressCounty = new SortField("county", "(COALESCE((SELECT lower(\"county\") FROM \"ContactAddresses\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"purpose\"='OTHER_1'),''))", SortField.SortOrder.Ascending);
        public static readonly SortField OtherAddressCountry = new SortField("country", "(COALESCE((SELECT lower(\"country\") FROM \"ContactAddresses\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"purpose\"='OTHER_1'),''))", SortField.SortOrder.Ascending);

        /// <summary>
        /// IM entries filter on "imType" rather than purpose. The enum value is cast to int and
        /// concatenated into the SQL when the class initializes, so the stored numbers must match
        /// IMType's numeric values; renumbering the enum changes which rows each field matches.
        /// </summary>
        public static readonly SortField AIM = new SortField("uin", "(COALESCE((SELECT lower(\"uin\") FROM \"ContactIM\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"imType\"=" + (int)IMType.AIM + "),''))", SortField.SortOrder.Ascending);
        public static readonly SortField GaduGadu = new SortField("uin", "(COALESCE((SELECT lower(\"uin\") FROM \"ContactIM\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"imType\"=" + (int)IMType.GaduGadu + "),''))", SortField.SortOrder.Ascending);
        public static readonly SortField GoogleTalk = new SortField("uin", "(COALESCE((SELECT lower(\"uin\") FROM \"ContactIM\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"imType\"=" + (int)IMType.GoogleTalk + "),''))", SortField.SortOrder.Ascending);
        public static readonly SortField ICQ = new SortField("uin", "(COALESCE((SELECT lower(\"uin\") FROM \"ContactIM\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"imType\"=" + (int)IMType.ICQ + "),''))", SortField.SortOrder.Ascending);
        public static readonly SortField IRC = new SortField("uin", "(COALESCE((SELECT lower(\"uin\") FROM \"ContactIM\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"imType\"=" + (int)IMType.IRC + "),''))", SortField.SortOrder.Ascending);
        public static readonly SortField Jabber = new SortField("uin", "(COALESCE((SELECT lower(\"uin\") FROM \"ContactIM\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"imType\"=" + (int)IMType.Jabber + "),''))", SortField.SortOrder.Ascending);
        public static readonly SortField MSN = new SortField("uin", "(COALESCE((SELECT lower(\"uin\") FROM \"ContactIM\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"imType\"=" + (int)IMType.MSN + "),''))", SortField.SortOrder.Ascending);
        public static readonly SortField Skype = new SortField("uin", "(COALESCE((SELECT lower(\"uin\") FROM \"ContactIM\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"imType\"=" + (int)IMType.Skype + "),''))", SortField.SortOrder.Ascending);
        public static readonly SortField Yahoo = new SortField("uin", "(COALESCE((SELECT lower(\"uin\") FROM \"ContactIM\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"imType\"=" + (int)IMType.Yahoo + "),''))", SortField.SortOrder.Ascending);
        /// <summary>
        /// OtherIM selects rows whose imType equals IMType.Unknown, not every type missing from the
        /// list above.
        /// </summary>
        public static readonly SortField OtherIM = new SortField("uin", "(COALESCE((SELECT lower(\"uin\") FROM \"ContactIM\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"imType\"=" + (int)IMType.Unknown + "),''))", SortField.SortOrder.Ascending);

        /// <summary>
        /// Homepage entries all use the field name "url" and read from ContactHomepages. They
        /// differ only by purpose: 'URL_1' through 'URL_3' here, then 'FBURL_1', 'CALURI_1' and
        /// 'CALADRURI_1' for the next three fields.
        /// </summary>
        public static readonly SortField WebPage = new SortField("url", "(COALESCE((SELECT lower(\"url\") FROM \"ContactHomepages\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"purpose\"='URL_1'),''))", SortField.SortOrder.Ascending);
        public static readonly SortField WebPage2 = new SortField("url", "(COALESCE((SELECT lower(\"url\") FROM \"ContactHomepages\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"purpose\"='URL_2'),''))", SortField.SortOrder.Ascending);
        public static readonly SortField WebPage3 = new SortField("url", "(COALESCE((SELECT lower(\"url\") FROM \"ContactHomepages\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"purpose\"='URL_3'),''))", SortField.SortOrder.Ascending);
        /// <summary>
        /// FreeBusyURL, CalendarURI and CalendarRequestURI reuse the homepage table, so they are
        /// stored as purpose-tagged URL rows.
        /// </summary>
        public static readonly SortField FreeBusyURL = new SortField("url", "(COALESCE((SELECT lower(\"url\") FROM \"ContactHomepages\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"purpose\"='FBURL_1'),''))", SortField.SortOrder.Ascending);
        public static readonly SortField CalendarURI = new SortField("url", "(COALESCE((SELECT lower(\"url\") FROM \"ContactHomepages\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"purpose\"='CALURI_1'),''))", SortField.SortOrder.Ascending);
        public static readonly SortField CalendarRequestURI = new SortField("url", "(COALESCE((SELECT lower(\"url\") FROM \"ContactHomepages\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"purpose\"='CALADRURI_1'),''))", SortField.SortOrder.Ascending);

        /// <summary>
        /// This is the only field given an array of names, because its expression reads two
        /// columns. COALESCE takes fileAs first and falls back to displayName when fileAs becomes
        /// NULL, then trim and lower normalize the result. For example, a NULL fileAs with
        /// displayName " Anna" orders as "anna".
        /// </summary>
        public static readonly SortField Caption = new SortField(new string[] { "fileAs", "displayName" }, "(lower(trim(COALESCE(NULLIF(\"fileAs\",\"\"),NULLIF(\"displayName\",\"\"),\"\"))))", SortField.SortOrder.Ascending);
        /// <summary>
        /// PrimaryEmail selects the email row flagged "isPrimary"=1 rather than a fixed slot, so it
        /// can match any of EMAIL_1 to EMAIL_3; with no primary row, the contact sorts as ''.
        /// </summary>
        public static readonly SortField PrimaryEmail = new SortField("email", "(COALESCE((SELECT lower(\"email\") FROM \"ContactEmails\" WHERE \"parentId\"=\"ContactItems\".\"id\" AND \"isPrimary\"=1),''))", SortField.SortOrder.Ascending);
        /// <summary>
        /// The expression looks up the contact's "folder" in the folders.Folders table of another
        /// schema and returns that row's id, so the SQL orders by folder id. The fourth argument
        /// passes FolderSort.LocalizeFolder to SortField. Unlike the subquery fields above it has
        /// no COALESCE, so a folder id with no matching row yields NULL.
        /// </summary>
        public static readonly SortField Folder = new SortField("folder", "(select id from folders.Folders where id=folder)", SortField.SortOrder.Ascending, FolderSort.LocalizeFolder);
        /// <summary>
        /// Builds one comma-joined string of the contact's category ids, limited to relations whose
        /// parentType equals CategoryParentTypes.Contact cast to int, and ordered by category
        /// priority descending, then id ascending. For example, categories 5 (priority 2) and 3
        /// (priority 9) give "3,5". Contacts with no categories give '', and comparison is textual,
        /// so "10" sorts before "2". The fourth argument passes CategorySort.LocalizeCategories to
        /// SortField.
        /// </summary>
        public static readonly SortField Category = new SortField("category", "(COALESCE((SELECT group_concat(categoryId, \",\") FROM (SELECT category_index.CategoryRelations.categoryId AS categoryId FROM category_index.CategoryRelations JOIN category_index.Categories ON category_index.CategoryRelations.categoryId = category_index.Categories.id WHERE category_index.CategoryRelations.parentId = contact_index.ContactItems.id AND category_index.CategoryRelations.parentType = " + (int)MailClient.Categories.CategoryParentTypes.Contact + " ORDER BY category_index.Categories.priority DESC, category_index.Categories.id ASC)),''))", SortField.SortOrder.Ascending, MailClient.Storage.Application.Categories.CategorySort.LocalizeCategories);
	}
}
