/*
 * Contact web address entry: URL text with a description and purpose.
 */
namespace MailClient.Contact
{
    public interface IContactHomepage
    {
        string Description { get; set; }

        string Purpose { get; set; }

        string Url { get; set; }
    }
}
