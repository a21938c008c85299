/*
 * A category record that also keeps a reference to the database repository it belongs to. Both
 * constructors pass the category values to the base class and then store that repository
 * reference.
 */
using System;

namespace MailClient.Storage.Data.SQLite
{
    internal class DbCategoryRepositoryItem : CategoryRepositoryItem
    {
        internal DbCategoryRepository store;

        private object instanceLock = new object();

        public DbCategoryRepositoryItem(ulong oid, DbCategoryRepository store, CategoryObjectFlags flags, string name, string fixedName, UI.Themes.ColorPreset colorPreset, int priority) : base(oid, flags, name, fixedName, colorPreset, priority)
        {
            this.store = store;
        }

        public DbCategoryRepositoryItem(ulong oid, DbCategoryRepository store, ICategoryRepositoryItem item) : base(oid, item.Flags, item.Name, item.FixedName, item.ColorPreset, item.Priority)
        {
            this.store = store;
        }

        /// <summary>
        /// The copy is a plain CategoryRepositoryItem with oid 0 and no store reference, so it is
        /// detached from this database record.
        /// </summary>
        public override IRepositoryItem Copy()
        {
            return new CategoryRepositoryItem(0, this.Flags, this.Name, this.FixedName, this.ColorPreset, this.Priority);
        }
    }
}
