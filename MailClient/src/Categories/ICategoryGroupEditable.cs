/*
 * Group of categorized items that exposes the active and selected items, plus BeginUpdate and
 * EndUpdate calls.
 */
using System.Collections.Generic;

namespace MailClient.Categories
{
    public interface ICategoryGroupEditable
    {
        IEnumerable<ICategoriesItem> ActiveCategoriesItems { get; }
        IEnumerable<ICategoriesItem> SelectedCategoriesItems { get; }
        void BeginUpdate();
        void EndUpdate();
    }
}
