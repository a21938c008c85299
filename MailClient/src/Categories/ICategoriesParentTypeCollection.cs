/*
 * Holds a settable flag for each item kind, indexed by CategoryParentTypes.
 */
namespace MailClient.Categories
{
    public interface ICategoriesParentTypeCollection
    {
        bool this[CategoryParentTypes parentType] { get; set; }
    }
}
