/*
 * Contact email entry: a MailAddress, description, purpose, and the primary flag that ContactUtils
 * reads.
 */
using MailClient.Mail;

namespace MailClient.Contact
{
    public interface IContactEmail
    {
        string Description { get; set; }

        MailAddress Email { get; set; }

        string Purpose { get; set; }

        bool IsPrimary { get; set; }
    }
}
