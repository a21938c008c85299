/*
 * Converts one address-book record, a sequence of uint-keyed values, into a contact. ToContact
 * walks the record once and casts each key to WabTag. Name parts, comment, title, organization and
 * assistant phone are set directly, while telephones, emails, languages and home pages are
 * appended as they appear. Address parts are held in three groups of locals (work, home and other)
 * during the walk. They become addresses only afterwards, because the parts of one address can
 * arrive in any order. Keys not listed in WabTag match no case and are dropped without error.
 */
using MailClient.Contact;
using MailClient.Mail;
using System;
using System.Collections.Generic;

namespace MailClient.Importers.Wab
{
    /// <summary>
    /// Static and holds no state; its single entry point, ToContact, is called once per record by
    /// WABContactList's enumerators.
    /// </summary>
    internal static class WABContact
    {
        /// <summary>
        /// The record keys that ToContact understands. A key with any other value falls through the
        /// switch and contributes nothing to the contact.
        /// </summary>
        private enum WabTag : uint
        {
            PR_DISPLAY_NAME = 0x3001,
            PR_EMAIL_ADDRESS = 0x3003,
            PR_COMMENT = 0x3004,
            PR_CALLBACK_TELEPHONE_NUMBER = 0x3A02,
            PR_GIVEN_NAME = 0x3A06,
            PR_BUSINESS_TELEPHONE_NUMBER = 0x3A08,
            PR_HOME_TELEPHONE_NUMBER = 0x3A09,
            PR_LANGUAGE = 0x3A0C,
            PR_SURNAME = 0x3A11,
            PR_COMPANY_NAME = 0x3A16,
            PR_TITLE = 0x3A17,
            PR_PRIMARY_TELEPHONE_NUMBER = 0x3A1A,
            PR_BUSINESS2_TELEPHONE_NUMBER = 0x3A1B,
            PR_MOBILE_TELEPHONE_NUMBER = 0x3A1C,
            PR_RADIO_TELEPHONE_NUMBER = 0x3A1D,
            PR_CAR_TELEPHONE_NUMBER = 0x3A1E,
            PR_OTHER_TELEPHONE_NUMBER = 0x3A1F,
            PR_PAGER_TELEPHONE_NUMBER = 0x3A21,
            PR_PRIMARY_FAX_NUMBER = 0x3A23,
            PR_BUSINESS_FAX_NUMBER = 0x3A24,
            PR_HOME_FAX_NUMBER = 0x3A25,
            PR_COUNTRY = 0x3A26,
            PR_LOCALITY = 0x3A27,
            PR_STATE_OR_PROVINCE = 0x3A28,
            PR_STREET_ADDRESS = 0x3A29,
            PR_POSTAL_CODE = 0x3A2A,
            PR_POST_OFFICE_BOX = 0x3A2B,
            PR_ASSISTANT_TELEPHONE_NUMBER = 0x3A2E,
            PR_HOME2_TELEPHONE_NUMBER = 0x3A2F,
            PR_MIDDLE_NAME = 0x3A44,
            PR_DISPLAY_NAME_PREFIX = 0x3A45,
            PR_PERSONAL_HOME_PAGE = 0x3A50,
            PR_BUSINESS_HOME_PAGE = 0x3A51,
            PR_COMPANY_MAIN_PHONE_NUMBER = 0x3A57,
            PR_HOME_ADDRESS_CITY = 0x3A59,
            PR_HOME_ADDRESS_COUNTRY = 0x3A5A,
            PR_HOME_ADDRESS_POSTAL_CODE = 0x3A5B,
            PR_HOME_ADDRESS_STATE = 0x3A5C,
            PR_HOME_ADDRESS_STREET = 0x3A5D,
            PR_HOME_ADDRESS_POST_OFFICE_BOX = 0x3A5E,
            PR_OTHER_ADDRESS_CITY = 0x3A5F,
            PR_OTHER_ADDRESS_COUNTRY = 0x3A60,
            PR_OTHER_ADDRESS_POSTAL_CODE = 0x3A61,
            PR_OTHER_ADDRESS_STATE = 0x3A62,
            PR_OTHER_ADDRESS_STREET = 0x3A63,
            PR_OTHER_ADDRESS_POST_OFFICE_BOX = 0x3A64
        }

        /// <summary>
        /// Every handled value is read with a direct (String) cast, so a non-string value under a
        /// handled key throws InvalidCastException, while a null value is stored as null. For
        /// scalar fields such as DisplayName or Title, a repeated key overwrites the earlier value.
        /// For list fields such as Telephones, each occurrence adds another entry.
        /// </summary>
        public static IContact ToContact(WABRecord record)
        {
            // A fresh composer is made on each call, so nothing is shared between records.
            IContact contact = new ContactComposer(ContactType.Contact);

            // Home address parts. Null means the part was not in the record, and any non-null part
            // causes a home address to be built after the loop.
            String addressHome_PostOfficeBox = null;
            String addressHome_Street = null;
            String addressHome_City = null;
            String addressHome_Country = null;
            String addressHome_State = null;
            String addressHome_ZIP = null;

            // Other address parts, under the same rule as the home group.
            String addressOther_PostOfficeBox = null;
            String addressOther_Street = null;
            String addressOther_City = null;
            String addressOther_Country = null;
            String addressOther_State = null;
            String addressOther_ZIP = null;

            // The work group is filled from the unprefixed location keys (PR_COUNTRY, PR_LOCALITY,
            // PR_STREET_ADDRESS and so on), since no key in WabTag names a business address.
            String addressWork_PostOfficeBox = null;
            String addressWork_Street = null;
            String addressWork_City = null;
            String addressWork_Country = null;
            String addressWork_State = null;
            String addressWork_ZIP = null;

            // Order matters here. Phones whose primary flag comes from Telephones.Count take it
            // only when nothing was added before them, so the record's enumeration order decides
            // which of those is primary.
            foreach (KeyValuePair<uint, Object> tag in record)
            {
                switch ((WabTag)tag.Key)
                {
                    case WabTag.PR_DISPLAY_NAME:
                        contact.Name.DisplayName = (String)tag.Value;
                        break;
                    case WabTag.PR_EMAIL_ADDRESS:
                        // The string goes through MailAddress's explicit conversion before being
                        // wrapped. Every email entry is labeled EMAIL_1 and marked primary.
                        contact.Emails.Add(new ContactEmail((MailAddress)(String)tag.Value, "EMAIL_1", "", true));
                        break;
                    case WabTag.PR_COMMENT:
                        contact.Comment = (String)tag.Value;
                        break;
                    case WabTag.PR_CALLBACK_TELEPHONE_NUMBER:
                        // Callback and home numbers are always added as non-primary, whatever
                        // their position in the record.
                        contact.Telephones.Add(new ContactTelephone("", (String)tag.Value, "", "CALLBACK_1", "", false));
                        break;
                    case WabTag.PR_GIVEN_NAME:
                        contact.Name.FirstName = (String)tag.Value;
                        break;
                    case WabTag.PR_BUSINESS_TELEPHONE_NUMBER:
                        // Business and primary numbers are always marked primary, regardless of
                        // what was added before them.
                        contact.Telephones.Add(new ContactTelephone("", (String)tag.Value, "", "WORK_1", "", true));
                        break;
                    case WabTag.PR_HOME_TELEPHONE_NUMBER:
                        contact.Telephones.Add(new ContactTelephone("", (String)tag.Value, "", "HOME_1", "", false));
                        break;
                    case WabTag.PR_COMPANY_NAME:
                        contact.Organization = (String)tag.Value;
                        break;
                    case WabTag.PR_LANGUAGE:
                        contact.LanguageList.Add((String)tag.Value);
                        break;
                    case WabTag.PR_SURNAME:
                        contact.Name.LastName = (String)tag.Value;
                        break;
                    case WabTag.PR_MIDDLE_NAME:
                        contact.Name.MiddleName = (String)tag.Value;
                        break;
                    case WabTag.PR_DISPLAY_NAME_PREFIX:
                        contact.Name.Prefix = (String)tag.Value;
                        break;
                    case WabTag.PR_TITLE:
                        contact.Title = (String)tag.Value;
                        break;
                    case WabTag.PR_PRIMARY_TELEPHONE_NUMBER:
                        contact.Telephones.Add(new ContactTelephone("", (String)tag.Value, "", "OTHER_1", "", true));
                        break;
                    case WabTag.PR_BUSINESS2_TELEPHONE_NUMBER:
                        // Primary only if no telephone has been added yet. For example, if this is
                        // the record's first phone and a car number follows, this entry gets true
                        // and the car number gets false.
                        contact.Telephones.Add(new ContactTelephone("", (String)tag.Value, "", "WORK_2", "", contact.Telephones.Count == 0));
                        break;
                    case WabTag.PR_MOBILE_TELEPHONE_NUMBER:
                        // The same first-added rule applies to the radio, car, other, pager, fax,
                        // home2 and company numbers below.
                        contact.Telephones.Add(new ContactTelephone("", (String)tag.Value, "", "CELL_1", "", contact.Telephones.Count == 0));
                        break;
                    case WabTag.PR_RADIO_TELEPHONE_NUMBER:
                        contact.Telephones.Add(new ContactTelephone("", (String)tag.Value, "", "RADIO_1", "", contact.Telephones.Count == 0));
                        break;
                    case WabTag.PR_CAR_TELEPHONE_NUMBER:
                        contact.Telephones.Add(new ContactTelephone("", (String)tag.Value, "", "CAR_1", "", contact.Telephones.Count == 0));
                        break;
                    case WabTag.PR_OTHER_TELEPHONE_NUMBER:
                        contact.Telephones.Add(new ContactTelephone("", (String)tag.Value, "", "OTHER_1", "", contact.Telephones.Count == 0));
                        break;
                    case WabTag.PR_PAGER_TELEPHONE_NUMBER:
                        contact.Telephones.Add(new ContactTelephone("", (String)tag.Value, "", "PAGER_1", "", contact.Telephones.Count == 0));
                        break;
                    case WabTag.PR_PRIMARY_FAX_NUMBER:
                        // Both fax keys map into Telephones with FAX labels rather than into a
                        // separate list, and their primary flag follows the first-added rule.
                        contact.Telephones.Add(new ContactTelephone("", (String)tag.Value, "", "FAXWORK_1", "", contact.Telephones.Count == 0));
                        break;
                    case WabTag.PR_BUSINESS_FAX_NUMBER:
                        contact.Telephones.Add(new ContactTelephone("", (String)tag.Value, "", "FAXWORK_2", "", contact.Telephones.Count == 0));
                        break;
                    case WabTag.PR_HOME_FAX_NUMBER:
                        contact.Telephones.Add(new ContactTelephone("", (String)tag.Value, "", "FAXHOME_1", "", contact.Telephones.Count == 0));
                        break;
                    case WabTag.PR_COUNTRY:
                        // The value is only stored here; the work address is assembled after the
                        // loop, once all its parts are known.
                        addressWork_Country = (String)tag.Value;
                        break;
                    case WabTag.PR_LOCALITY:
                        addressWork_City = (String)tag.Value;
                        break;
                    case WabTag.PR_STATE_OR_PROVINCE:
                        addressWork_State = (String)tag.Value;
                        break;
                    case WabTag.PR_STREET_ADDRESS:
                        addressWork_Street = (String)tag.Value;
                        break;
                    case WabTag.PR_POSTAL_CODE:
                        addressWork_ZIP = (String)tag.Value;
                        break;
                    case WabTag.PR_POST_OFFICE_BOX:
                        addressWork_PostOfficeBox = (String)tag.Value;
                        break;
                    case WabTag.PR_ASSISTANT_TELEPHONE_NUMBER:
                        // Assistant number is a single property, so a later one replaces an
                        // earlier one instead of being added to Telephones.
                        contact.AssistantsPhone = (String)tag.Value;
                        break;
                    case WabTag.PR_HOME2_TELEPHONE_NUMBER:
                        contact.Telephones.Add(new ContactTelephone("", (String)tag.Value, "", "HOME_2", "", contact.Telephones.Count == 0));
                        break;
                    case WabTag.PR_PERSONAL_HOME_PAGE:
                        // The personal page is labeled URL_1 and the business page URL_2; each
                        // occurrence appends another entry.
                        contact.URIs.Add(new ContactHomepage((String)tag.Value, "URL_1", ""));
                        break;
                    case WabTag.PR_BUSINESS_HOME_PAGE:
                        contact.URIs.Add(new ContactHomepage((String)tag.Value, "URL_2", ""));
                        break;
                    case WabTag.PR_COMPANY_MAIN_PHONE_NUMBER:
                        contact.Telephones.Add(new ContactTelephone("", (String)tag.Value, "", "COMPANY_1", "", contact.Telephones.Count == 0));
                        break;
                    case WabTag.PR_HOME_ADDRESS_CITY:
                        addressHome_City = (String)tag.Value;
                        break;
                    case WabTag.PR_HOME_ADDRESS_COUNTRY:
                        addressHome_Country = (String)tag.Value;
                        break;
                    case WabTag.PR_HOME_ADDRESS_POSTAL_CODE:
                        addressHome_ZIP = (String)tag.Value;
                        break;
                    case WabTag.PR_HOME_ADDRESS_STATE:
                        addressHome_State = (String)tag.Value;
                        break;
                    case WabTag.PR_HOME_ADDRESS_STREET:
                        addressHome_Street = (String)tag.Value;
                        break;
                    case WabTag.PR_HOME_ADDRESS_POST_OFFICE_BOX:
                        addressHome_PostOfficeBox = (String)tag.Value;
                        break;
                    case WabTag.PR_OTHER_ADDRESS_CITY:
                        addressOther_City = (String)tag.Value;
                        break;
                    case WabTag.PR_OTHER_ADDRESS_COUNTRY:
                        addressOther_Country = (String)tag.Value;
                        break;
                    case WabTag.PR_OTHER_ADDRESS_POSTAL_CODE:
                        addressOther_ZIP = (String)tag.Value;
                        break;
                    case WabTag.PR_OTHER_ADDRESS_STATE:
                        addressOther_State = (String)tag.Value;
                        break;
                    case WabTag.PR_OTHER_ADDRESS_STREET:
                        addressOther_Street = (String)tag.Value;
                        break;
                    case WabTag.PR_OTHER_ADDRESS_POST_OFFICE_BOX:
                        addressOther_PostOfficeBox = (String)tag.Value;
                        break;
                }
            }

            // Builds the work address if at least one of its six parts was seen. Missing parts
            // become empty strings, so the address holds no nulls. Work is checked before home and
            // other, so when Addresses starts empty it is the one that gets true from Count == 0.
            if (addressWork_City != null || addressWork_Country != null || addressWork_ZIP != null || addressWork_State != null || addressWork_Street != null || addressWork_PostOfficeBox != null)
            {
                contact.Addresses.Add(new ContactAddress((addressWork_PostOfficeBox ?? String.Empty), (addressWork_Street ?? String.Empty), (addressWork_City ?? String.Empty), (addressWork_State ?? String.Empty), (addressWork_Country ?? String.Empty), (addressWork_ZIP ?? String.Empty), "BUSINESS", String.Empty, String.Empty, contact.Addresses.Count == 0));
            }
            // Home address, same rule. It is primary only when no work address was added just
            // before. Example: a record with only a home city yields one HOME address with that
            // city, empty other fields and primary true.
            if (addressHome_City != null || addressHome_Country != null || addressHome_ZIP != null || addressHome_State != null || addressHome_Street != null || addressHome_PostOfficeBox != null)
            {
                contact.Addresses.Add(new ContactAddress((addressHome_PostOfficeBox ?? String.Empty), (addressHome_Street ?? String.Empty), (addressHome_City ?? String.Empty), (addressHome_State ?? String.Empty), (addressHome_Country ?? String.Empty), (addressHome_ZIP ?? String.Empty), "HOME", String.Empty, String.Empty, contact.Addresses.Count == 0));
            }
            // The other address comes last and is primary only if neither a work nor a home
            // address was built.
            if (addressOther_City != null || addressOther_Country != null || addressOther_ZIP != null || addressOther_State != null || addressOther_Street != null || addressOther_PostOfficeBox != null)
            {
                contact.Addresses.Add(new ContactAddress((addressOther_PostOfficeBox ?? String.Empty), (addressOther_Street ?? String.Empty), (addressOther_City ?? String.Empty), (addressOther_State ?? String.Empty), (addressOther_Country ?? String.Empty), (addressOther_ZIP ?? String.Empty), "OTHER", String.Empty, String.Empty, contact.Addresses.Count == 0));
            }

            // The contact is returned even when no key matched, carrying only what the composer
            // set up on construction.
            return contact;
        }
    }
}
