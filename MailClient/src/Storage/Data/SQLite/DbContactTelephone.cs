namespace MailClient.Storage.Data.SQLite
{
    /// <summary>
    /// A ContactTelephone record in SQLite, linked to its parent contact record.
    /// </summary>
    internal class DbContactTelephone : ContactTelephone
    {
        /// <summary>
        /// parentItem gives the owning contact.
        /// </summary>
        internal DbContactRepositoryItem parentItem;

        public DbContactTelephone(ulong oid, DbContactRepositoryItem parentItem, ContactTelephone item)
            : base(oid, item)
        {
            this.parentItem = parentItem;
        }

        public DbContactTelephone(ulong oid, DbContactRepositoryItem parentItem, string prefix, string telephone, string suffix, string purpose, string description, bool isPrimary)
            : base(oid, prefix, telephone, suffix, purpose, description, isPrimary)
        {
            this.parentItem = parentItem;
        }
    }
}
