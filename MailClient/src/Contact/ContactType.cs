/*
 * Kind of contact record: plain contact, distribution list or organization.
 */
namespace MailClient.Contact
{
    public enum ContactType
    {
        Contact,
        DistributionList,
        Organization
    }
}
