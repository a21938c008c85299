/*
 * Turns a contact into an address string. A distribution list gives all its addresses joined by
 * semicolons; any other contact gives its primary address, or else its first.
 */
using System;
using System.Text;

namespace MailClient.Contact
{
    public static class ContactUtils
    {
        public static string GetContactEmails(IContact contact)
        {
            // A null contact or an empty Emails collection gives an empty string, never null.
            if (contact == null || contact.Emails.Count == 0)
            {
                return String.Empty;
            }

            if (contact.Type == ContactType.DistributionList)
            {
                StringBuilder list = new StringBuilder();
                foreach (IContactEmail ctEmail in contact.Emails)
                {
                    // The separator goes before every address except the first, so members A and B
                    // give "A;B" with no trailing semicolon.
                    if (list.Length > 0)
                        list.Append(';');

                    list.Append(ctEmail.Email.Address);
                }
                return list.ToString();
            }
            else
            {
                foreach (IContactEmail ctEmail in contact.Emails)
                {
                    if (ctEmail.IsPrimary)
                        return ctEmail.Email.Address;
                }
                // If no address is marked primary, this returns the first one in enumeration
                // order.
                foreach (IContactEmail ctEmail in contact.Emails)
                {
                    return ctEmail.Email.Address;
                }
                return string.Empty;
            }
        }
    }
}
