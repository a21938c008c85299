/*
 * Contact gender values, including an Unknown option.
 */
namespace MailClient.Contact
{
    public enum Gender
    {
        Male,
        Female,
        Unknown
    }
}
