/*
 * Holds a repository item together with an original item of the same type; both are set once in
 * the constructor and exposed only through getters.
 */
namespace MailClient.Storage.Data
{
    public class RepositoryItemPair<TRepositoryItem>
    {
        public RepositoryItemPair(TRepositoryItem item, TRepositoryItem originalItem)
        {
            this.item = item;
            this.originalItem = originalItem;
        }

        TRepositoryItem item;
        public TRepositoryItem Item
        {
            get { return item; }
        }

        TRepositoryItem originalItem;
        public TRepositoryItem OriginalItem
        {
            get { return originalItem; }
        }
    }
}
