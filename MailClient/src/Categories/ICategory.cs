/*
 * Category contract: a read-only ID and fixed name, and an editable name and display name. It also
 * has a color preset with a preview image, a priority, three boolean flags, and the item kinds it
 * applies to.
 */
using MailClient.UI.Themes;
using System.Drawing;

namespace MailClient.Categories
{
    public interface ICategory
    {
        int ID { get; }
        string Name { get; set; }
        string FixedName { get; }
        string DisplayName { get; set; }
        ColorPreset ColorPreset { get; set; }
        Image ColorPresetPreview { get; }
        int Priority { get; set; }
        bool IsLabel { get; set; }
        bool IsSystemCategory { get; set; }
        bool IsLocalizable { get; set; }
        ICategoriesParentTypeCollection ParentType { get; }
    }
}
