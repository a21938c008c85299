/*
 * The kinds of change an UpdateAction can record.
 */
namespace MailClient.Storage.Application
{
    public enum UpdateOperation
    {
        Add,
        Remove,
        Update
    }
}
