/*
 * A bindable list that tracks removed items in Deleted. Removing, clearing or replacing an entry
 * adds the old item to Deleted. Inserting an item, or setting it into a slot, takes it back out.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MailClient.Utils
{
    public class DeletableCollection<TItem> : Collections.BindableList<TItem>
    {
        Collection<TItem> deleted;

        public DeletableCollection(IList<TItem> items)
            : base(items)
        {
            init();
        }

        public DeletableCollection()
            : base()
        {
            init();
        }

        /// <summary>
        /// Both constructors call this, so Deleted is never null after construction.
        /// </summary>
        protected void init()
        {
            deleted = new Collection<TItem>();
        }

        public Collection<TItem> Deleted
        {
            get
            {
                return deleted;
            }
        }

        protected void addDeleted(TItem item)
        {
            // The check keeps each item in Deleted at most once, even if it is removed several
            // times.
            if (!deleted.Contains(item))
            {
                deleted.Add(item);
            }
        }

        protected void removeDeleted(TItem item)
        {
            deleted.Remove(item);
        }

        protected override void ClearItems()
        {
            // This must run before base.ClearItems, because after that the list is empty and
            // nothing would be recorded.
            foreach (TItem item in this)
            {
                addDeleted(item);
            }
            base.ClearItems();
        }

        protected override void InsertItem(int index, TItem item)
        {
            // Re-inserting an item that was deleted cancels its deletion.
            removeDeleted(item);
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            addDeleted(this[index]);
            base.RemoveItem(index);
        }

        protected override void SetItem(int index, TItem item)
        {
            // The old item is added before the new one is removed. So SetItem(i, x) where this[i]
            // is already x leaves x out of Deleted.
            addDeleted(this[index]);
            removeDeleted(item);
            base.SetItem(index, item);         
        }
    }
}
