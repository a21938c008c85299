/*
 * Provides a menu item whose drop-down lists the categories for one parent type. Check marks show
 * whether all, some or none of the current items carry each category, and a click applies the
 * change to every item. SetCategoryGroup supplies the group and chooses between active and
 * selected items. RefreshState enables the item only when at least one such item exists and marks
 * the submenu stale, so the next OnDropDownShow rebuilds it through FillSubmenu. Each change runs
 * between BeginUpdate and EndUpdate on the group.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MailClient.Categories;
using MailClient.Resources.UI.Controls;

namespace MailClient.UI.Controls.ToolStripControls
{
    public class ToolStripCategorize : ToolStripMenuItem
    {
        /// <summary>
        /// The constructor leaves this unset. Set it before RefreshState, opening the drop-down or
        /// a click, because all of these dereference it.
        /// </summary>
        ICategoryGroupEditable categoryGroupEditable;
        CategoryParentTypes categoryParentType;
        bool useActiveItems;
        /// <summary>
        /// Starts false, so the submenu stays empty until RefreshState has been called.
        /// </summary>
        bool refreshSubmenu;

        /// <summary>
        /// True as soon as CategoriesItems yields one element; the loop returns on its first pass,
        /// so the sequence is never enumerated further.
        /// </summary>
        protected bool isSelectedItem
        {
            get
            {
                foreach (var item in CategoriesItems)
                {
                    return true;
                }

                return false;
            }
        }

        public ToolStripCategorize()
            : base()
        {
        }

        public CategoryParentTypes CategoryParentType
        {
            get { return categoryParentType; }
            set { categoryParentType = value; }
        }

        public ICategoryGroupEditable CategoryGroupEditable
        {
            get { return categoryGroupEditable; }
            set { categoryGroupEditable = value; }
        }

        public bool UseActiveItems
        {
            get { return useActiveItems; }
            set { useActiveItems = value; }
        }

        /// <summary>
        /// Re-read on each access, so the result follows UseActiveItems at that moment.
        /// </summary>
        IEnumerable<ICategoriesItem> CategoriesItems
        {
            get
            {
                if (UseActiveItems)
                    return CategoryGroupEditable.ActiveCategoriesItems;
                else
                    return CategoryGroupEditable.SelectedCategoriesItems;
            }
        }

        /// <summary>
        /// This doesn't mark the submenu stale, so call RefreshState afterwards for the next
        /// drop-down to show the new group.
        /// </summary>
        public void SetCategoryGroup(ICategoryGroupEditable group, CategoryParentTypes parentType, bool useActiveItems)
        {
            this.CategoryGroupEditable = group;
            this.CategoryParentType = parentType;
            this.UseActiveItems = useActiveItems;            
        }

        public void RefreshState()
        {
            // Only flags the submenu for rebuilding, deferring the work until the drop-down is
            // opened.
            refreshSubmenu = true;

            Enabled = isSelectedItem;
        }

        /// <summary>
        /// Rebuilds the drop-down and returns whether any items were passed in. Each item's
        /// categories go into a new CategoryList, which the method then consumes by removing
        /// matches.
        /// </summary>
        protected bool FillSubmenu(IEnumerable<ICategoriesItem> selectedItems, CategoryParentTypes parentType)
        {
            DropDownItems.Clear();
            // Every known category for the parent type gets one entry, in this order.
            var categories = new List<ICategory>(CategoriesManager.Instance[parentType]);
            var checkedItems = new List<CategoryList>();

            foreach (var item in selectedItems)
                checkedItems.Add(new CategoryList(item.Categories));

            // Counts lists, not categories, so this is true even when the items carry no
            // categories at all.
            var itemsSelected = checkedItems.Count > 0;

            foreach (var category in categories)
            {
                ToolStripMenuItem tmi = new ToolStripMenuItem(category.DisplayName, category.ColorPresetPreview);
                tmi.Tag = category;
                var found = false;
                var foundAll = true;
                // Remove both tests membership and consumes the match, so the lists end up holding
                // only categories the manager doesn't know. Example: with three items, two of
                // which have category A, found is true and foundAll false, giving Indeterminate.
                foreach (var item in checkedItems)
                    if (item.Remove(category))
                        found = true;
                    else
                        foundAll = false;

                if (found)
                {
                    if (foundAll)
                        tmi.CheckState = CheckState.Checked;
                    else
                        tmi.CheckState = CheckState.Indeterminate;
                }
                else
                {
                    tmi.CheckState = CheckState.Unchecked;
                }
                DropDownItems.Add(tmi);
            }

            // Whatever is left was not among the known categories. Removing a match from later
            // lists keeps each leftover category to one entry; it is ticked only when every item
            // had it.
            for (int i = 0; i < checkedItems.Count; i++)
            {
                // Removals touch only later lists, so the list being enumerated is never modified.
                foreach (var category in checkedItems[i])
                {
                    // Only the first list can yield Checked, because a leftover first seen in a
                    // later list was absent from every earlier list. Example: [X],[X] gives one
                    // Checked X; [],[Y] gives one Indeterminate Y.
                    bool all = i == 0;
                    for (int j = i + 1; j < checkedItems.Count; j++)
                    {
                        if (!checkedItems[j].Remove(category))
                            all = false;
                    }

                    ToolStripMenuItem tmi = new ToolStripMenuItem(category.DisplayName, category.ColorPresetPreview);
                    tmi.Tag = category;
                    tmi.CheckState = all ? CheckState.Checked : CheckState.Indeterminate;
                    DropDownItems.Add(tmi);
                }
            }

            // Marks the check state on each entry's preview image in the category's ContentText
            // colour; Unchecked entries keep the plain preview.
            foreach (ToolStripMenuItem item in DropDownItems)
            {
                var category = (ICategory)item.Tag;
                System.Drawing.Pen penBorder = new System.Drawing.Pen(category.ColorPreset.ContentText);
                System.Drawing.Brush brushFill = new System.Drawing.SolidBrush(category.ColorPreset.ContentText);
                switch (item.CheckState)
                {
                    // Indeterminate entries get a dot of radius 1.7 at the image centre. For a
                    // 16-pixel-square image x=y=8, so the dot spans 6.3 to 9.7.
                    case CheckState.Indeterminate:
                        System.Drawing.Image a = item.Image;
                        int x = a.Width / 2;
                        int y = a.Height / 2;
                        var r = 1.7f;
                        // Drawing goes onto a new Bitmap copy, leaving the image from
                        // ColorPresetPreview unchanged.
                        a = new System.Drawing.Bitmap(item.Image);
                        System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(a);
                        g.DrawEllipse(penBorder, x - r, y - r, 2 * r, 2 * r);
                        g.FillEllipse(brushFill, x - r, y - r, 2 * r, 2 * r);

                        item.Image = a;
                        break;
                    case CheckState.Checked:
                        System.Drawing.Image c = item.Image;
                        int wd = 2;
                        int hd = 4;
                        // Checked entries get a tick with a short arm of wd and a long arm of hd.
                        // For a 16×16 image, xd=(16+2-4)/2=7 and yd=(16+4-2)/2=9, so the points
                        // run (5,7), (7,9), (11,5) and back one pixel lower, making the stroke two
                        // pixels thick.
                        int xd = (c.Width + wd - hd) / 2;
                        int yd = (c.Height + hd - wd) / 2;
                        System.Drawing.Point[] points = new System.Drawing.Point[] { 
                            new System.Drawing.Point(xd - wd, yd - wd), //1
                            new System.Drawing.Point(xd, yd), //2
                            new System.Drawing.Point(xd + hd, yd - hd), //3
                            new System.Drawing.Point(xd + hd, yd - hd + 1), //4
                            new System.Drawing.Point(xd, yd + 1), //5
                            new System.Drawing.Point(xd - wd, yd - wd + 1) //6
                            };

                        c = new System.Drawing.Bitmap(item.Image);
                        System.Drawing.Graphics g2 = System.Drawing.Graphics.FromImage(c);
                        g2.DrawPolygon(penBorder, points);
                        g2.FillPolygon(brushFill, points);

                        item.Image = c;
                        break;
                }
            }

            // These are added after the drawing loop, because that loop casts every entry's Tag to
            // ICategory.
            DropDownItems.Add(new ToolStripSeparator());
            DropDownItems.Add(ToolStripControls_base.SelectNone);

            return itemsSelected;
       }

        /// <summary>
        /// A Checked entry removes its category. An Unchecked or Indeterminate entry adds it, so a
        /// partly applied category ends up on every item.
        /// </summary>
        protected override void OnDropDownItemClicked(ToolStripItemClickedEventArgs e)
        {
            base.OnDropDownItemClicked(e);

            var tsmi = e.ClickedItem as ToolStripMenuItem;
            // The separator is not a ToolStripMenuItem, so clicking it does nothing.
            if (tsmi == null)
                return;

            ICategory category = (ICategory)tsmi.Tag;
            if (category != null)
            {
                if (tsmi.CheckState == CheckState.Checked)
                {
                    RemoveCategory(category);
                    return;
                }

                AddCategory(category);
            }
            else
            {
                // An entry whose Tag is null clears the categories of every item.
                ClearCategories();
            }
        }

        /// <summary>
        /// Always true, so the item can open its drop-down, which triggers the deferred fill, while
        /// the list is still empty.
        /// </summary>
        public override bool HasDropDownItems
        {
            get
            {
                return true;
            }
        }

        protected override void OnDropDownShow(EventArgs e)
        {
            base.OnDropDownShow(e);

            if (refreshSubmenu)
            {
                var oldCursor = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;
                // Cleared before filling, so the list is rebuilt at most once per RefreshState.
                refreshSubmenu = false;
                this.FillSubmenu(CategoriesItems, CategoryParentType);
                Cursor.Current = oldCursor;
            }
        }
        
        /// <summary>
        /// Each item loses the category before it is added again, so items that already carry it
        /// don't receive a second entry.
        /// </summary>
        public void AddCategory(ICategory category)
        {
            // Afterwards the cursor is set to Arrow, not back to the cursor that was current
            // before.
            Cursor.Current = Cursors.WaitCursor;
            CategoryGroupEditable.BeginUpdate();

            foreach (ICategoriesItem item in CategoriesItems)
            {
                item.Categories.Remove(category);
                item.Categories.Add(category);
            }

            categoryGroupEditable.EndUpdate();
            Cursor.Current = Cursors.Arrow;
        }

        public void RemoveCategory(ICategory category)
        {
            Cursor.Current = Cursors.WaitCursor;
            CategoryGroupEditable.BeginUpdate();

            // Items that lack the category are passed to Remove as well; the result is ignored.
            foreach (ICategoriesItem item in CategoriesItems)
            {
                item.Categories.Remove(category);
            }

            categoryGroupEditable.EndUpdate();
            Cursor.Current = Cursors.Arrow;
        }

        public void ClearCategories()
        {
            Cursor.Current = Cursors.WaitCursor;
            CategoryGroupEditable.BeginUpdate();

            // Empties each item's whole category list, whatever parent type this menu shows.
            foreach (ICategoriesItem item in CategoriesItems)
            {
                item.Categories.Clear();
            }

            categoryGroupEditable.EndUpdate();
            Cursor.Current = Cursors.Arrow;
        }

    }
}
