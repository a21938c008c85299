/*
 * Names the two kinds of access rule entry: grant or deny.
 */
namespace MailClient.AccessControl
{
    public enum AccessControlType
    {
        Grant,
        Deny
    }
}
