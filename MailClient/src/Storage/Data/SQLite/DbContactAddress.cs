namespace MailClient.Storage.Data.SQLite
{
    /// <summary>
    /// A ContactAddress record in SQLite, linked to its parent contact record.
    /// </summary>
    internal class DbContactAddress : ContactAddress
    {
        /// <summary>
        /// parentItem gives the owning contact.
        /// </summary>
        internal DbContactRepositoryItem parentItem;

        public DbContactAddress(ulong oid, DbContactRepositoryItem parentItem, ContactAddress item)
            : base(oid, item)
        {
            this.parentItem = parentItem;
        }

        public DbContactAddress(ulong oid, DbContactRepositoryItem parentItem, string mailingName, string street, string city, string county, string country, string zip, string purpose, string description, string geo, bool isPrimary)
            : base(oid, mailingName, street, city, county, country, zip, purpose, description, geo, isPrimary)
        {
            this.parentItem = parentItem;
        }
    }
}
