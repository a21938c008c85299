/*
 * Links an item to a category, with flags for use as a category and as a label.
 */
namespace MailClient.Categories
{
    public interface ICategoryRelation
    {
        ICategory Category { get; }
        bool IsCategory { get; set; }
        bool IsLabel { get; set; }
    }
}
