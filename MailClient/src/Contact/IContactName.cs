/*
 * Parts of a contact's name, each an editable string, from prefix to suffix plus nickname,
 * initials, salutation and display name.
 */
namespace MailClient.Contact
{
    public interface IContactName
    {
        string DisplayName { get; set; }
        string FirstName { get; set; }
        string Initials { get; set; }
        string LastName { get; set; }
        string MiddleName { get; set; }
        string NickName { get; set; }
        string Prefix { get; set; }
        string Suffix { get; set; }
        string Salutation { get; set; }

    }
}
