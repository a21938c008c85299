/*
 * Keeps the contact items of a folder in step with the contact repository and adds two duties to
 * the generic item collection. For every contact that is added, each instant-messenger entry gets
 * its status from the IM manager. Attachments are carried across a save: AddingItems takes a
 * snapshot of each contact's attachments and AddedItems puts them back and drops the snapshot, so
 * the two calls must come in that order for the same items. Contacts can also be found by category
 * and by an IM identifier or e-mail address.
 */
using System.Collections.Generic;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Contact;
using MailClient.ComponentModel;
using MailClient.Attachments;
using MailClient.Contact;
using MailClient.Categories;
using MailClient.Storage.Application.Categories;
using MailClient.Data;
using MailClient.IM;
using MailClient.Tasks;
using MailClient.Storage.Data;

namespace MailClient.Storage.Application.Contact
{
    public class ContactItemCollection : ItemCollection<ContactItem,IContactRepositoryItem>, ICategoriesItemCollection
    {
        /// <summary>
        /// Pairs each contact being added with a copy of its attachments taken in AddingItems;
        /// entries are matched by reference and removed again in AddedItems.
        /// </summary>
        private List<KeyValuePair<ContactItem, List<IAttachment>>> addedItems =
            new List<KeyValuePair<ContactItem, List<IAttachment>>>();

        internal ContactItemCollection(Folder folder) :
            base(folder, FolderType.Contact, RepositoryFactory.ContactRepository)
        {
        }

		protected internal override ContactItem CreateItemObject(IContactRepositoryItem storageItem)
        {
            // The item's folder comes from the stored FolderId rather than from this collection's
            // folder.
            return new ContactItem(Folder.GetFolderObjectByOid(storageItem.FolderId), storageItem);
        }

        public override void Add(ContactItem item)
        {
            base.Add(item);

            foreach (IContactIM im in item.InstantMessengers)
            {
                // Each messenger's status is overwritten with the one the IM manager currently
                // reports for it.
                im.Status = IMManager.Instance.GetItemStatus(im).Status;
            }
        }

        public override void AddRange(IEnumerable<ContactItem> items)
        {
            base.AddRange(items);
            foreach (ContactItem cont in items)
            {
                foreach (IContactIM im in cont.InstantMessengers)
                {
                    im.Status = IMManager.Instance.GetItemStatus(im).Status;
                }
            }
        }

        public override void AddingItems(IEnumerable<ContactItem> items)
        {
            base.AddingItems(items);
            foreach (ContactItem item in items)
            {
                // A new list copies the attachments at this point, so later changes to
                // item.Attachments leave the snapshot unchanged.
                addedItems.Add(new KeyValuePair<ContactItem, List<IAttachment>>(item,
                    new List<IAttachment>(item.Attachments)));
            }
        }
        public override void AddedItems(IEnumerable<ContactItem> items)
        {
            base.AddedItems(items);
            foreach (ContactItem item in items)
            {
                // BeginUpdate and EndUpdate bracket the re-adding, so the attachments are applied
                // as a single update.
                item.BeginUpdate();
                // FindIndex compares by reference; if the item never went through AddingItems the
                // index is -1 and the indexer below throws ArgumentOutOfRangeException.
                int index = addedItems.FindIndex(delegate(KeyValuePair<ContactItem, List<IAttachment>> kv) { return kv.Key == item; });
                KeyValuePair<ContactItem, List<IAttachment>> tmp = addedItems[index];
                foreach (IAttachment attachment in tmp.Value)
                {
                    item.Attachments.Add(attachment);
                }
                item.EndUpdate();
                // Removing the used entry by its index keeps addedItems from growing across saves.
                addedItems.RemoveAt(index);
            }
        }
        #region ICategoriesItemCollection Members

        public IEnumerable<ICategoriesItem> FindItemsByCategory(CategoryItem category)
        {
            // The repository is cast to IContactRepository, and items are converted one at a time
            // as the caller iterates.
            IContactRepository repository = itemRepository as IContactRepository;
            foreach (IContactRepositoryItem item in repository.FindContactsByCategories(category.DataObject))
            {
                yield return CreateItemObject(item);
            }
        }

        #endregion ICategoriesItemCollection Members

        public IEnumerable<ContactItem> FindItemsByUinOrMail(string uinOrMail)
        {
            // Runs two queries, each combined with the folder's own condition through a
            // BooleanQuery with matchBoth true: first a Like match on imUin, then on emailEmail.
            // Results come in that order, and a contact matching both is yielded twice.
            Query.QueryCondition condition = new Query.FieldQuery("imUin", uinOrMail, Query.FieldQuery.QueryMatchType.Like);
            condition = new Query.BooleanQuery(true, condition, folder.Query.Condition);
            foreach (IContactRepositoryItem item in itemRepository.Find(new Query.QueryDefinition(condition)))
            {
                yield return CreateItemObject(item); 
            }

            condition = new Query.FieldQuery("emailEmail", uinOrMail, Query.FieldQuery.QueryMatchType.Like);
            condition = new Query.BooleanQuery(true, condition, folder.Query.Condition);
            foreach (IContactRepositoryItem item in itemRepository.Find(new Query.QueryDefinition(condition)))
            {
                yield return CreateItemObject(item);
            }
        }
    }
}
