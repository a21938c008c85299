/*
 * Outcomes a mail filter can choose for a message: keep it, delete it, or delete it permanently.
 */
namespace MailClient.Filters {
    public enum MailFilterAction {
        Keep,
        Delete,
        DeletePermanent
    }
}
