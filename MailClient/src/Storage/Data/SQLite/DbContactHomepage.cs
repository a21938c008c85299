namespace MailClient.Storage.Data.SQLite
{
    /// <summary>
    /// A ContactHomepage record in SQLite, linked to its parent contact record.
    /// </summary>
    internal class DbContactHomepage : ContactHomepage
    {
        /// <summary>
        /// parentItem gives the owning contact.
        /// </summary>
        internal DbContactRepositoryItem parentItem;

        public DbContactHomepage(ulong oid, DbContactRepositoryItem parentItem, ContactHomepage item)
            : base(oid, item)
        {
            this.parentItem = parentItem;
        }

        public DbContactHomepage(ulong oid, DbContactRepositoryItem parentItem, string url, string purpose, string description)
            : base(oid, url, purpose, description)
        {
            this.parentItem = parentItem;
        }
    }
}
