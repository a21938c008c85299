/*
 * Contact phone entry: a number with prefix and suffix, description, purpose, primary flag, and an
 * IsEmpty check.
 */
namespace MailClient.Contact
{
    public interface IContactTelephone
    {
        string Description { get; set; }

        string Prefix { get; set; }

        string Purpose { get; set; }

        string Suffix { get; set; }

        string Telephone { get; set; }

        bool IsPrimary { get; set; }

        bool IsEmpty();
    }
}
