/*
 * Postal address of a contact, with editable address parts, a GEO string, a purpose and a primary
 * flag.
 */
namespace MailClient.Contact
{
    public interface IContactAddress
    {
        string City { get; set; }

        string Country { get; set; }

        string County { get; set; }

        string Description { get; set; }

        string MailingName { get; set; }

        string Purpose { get; set; }

        string Street { get; set; }

        string Zip { get; set; }

        string GEO { get; set; }

        bool IsPrimary { get; set; }

        /// <summary>
        /// Because IsEmpty is a method, each implementation decides which fields count.
        /// </summary>
        bool IsEmpty();
    }
}
