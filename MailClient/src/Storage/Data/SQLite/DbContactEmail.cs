/*
 * ContactEmail variant that also keeps a link to its owning DbContactRepositoryItem. Both
 * constructors pass the other values to the base class and add only that link.
 */
using System.Drawing.Imaging;
using MailClient.Mail;

namespace MailClient.Storage.Data.SQLite
{
    internal class DbContactEmail : ContactEmail
    {
        internal DbContactRepositoryItem parentItem;
        public DbContactEmail(ulong oid, DbContactRepositoryItem parentItem, ContactEmail item)
            : base (oid, item)
        {
            this.parentItem = parentItem;
        }

        public DbContactEmail(ulong oid, DbContactRepositoryItem parentItem, MailAddress email, string purpose, string description, bool isPrimary)
            : base(oid, email, purpose, description, isPrimary)
        {
            this.parentItem = parentItem;
        }
    }
}
