/*
 * A drop-down button for toggling categories in a collection the caller supplies. SetSource lists
 * the categories of one parent type, plus any selected ones missing from it, as checkable menu
 * items tagged with their category. It then adds a separator and a select-none entry. A click adds
 * or removes the tagged category in the shared collection, or clears it for the tagless entry.
 * refreshHeader then rebuilds the button image and text, and SelectionChanged is raised.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using MailClient.Categories;
using MailClient.UI.Controls.ControlDataGrid;
using MailClient.Resources;
using MailClient.Resources.UI.Controls;

namespace MailClient.UI.Controls.ToolStripControls
{
    public class ToolStripDropDownCategory : ToolStripDropDownButton
	{
        /// <summary>
        /// Held by reference, so clicks change the caller's collection directly; null until
        /// SetSource is called.
        /// </summary>
        ICollection<ICategory> selectedItems = null;

        public ToolStripDropDownCategory()
            : base()
        {
            refreshHeader();
        }

        /// <summary>
        /// Sets selectedCategories.SelectedItems as source and auto refresh header.
        /// Doesn't create copy of source.
        /// </summary>
        public void SetSource(ICollection<ICategory> selectedItems, CategoryParentTypes parentType)
        {
            // Copied into a new list so appending extra selected categories leaves the manager's
            // own collection untouched.
            List<ICategory> items2show = new List<ICategory>(CategoriesManager.Instance[parentType]);
            this.selectedItems = selectedItems;
            // Selected categories absent from the manager's list for this type are appended so
            // they still appear and can be unchecked.
            foreach (ICategory parsedCategory in selectedItems)
                if (!items2show.Contains(parsedCategory))
                    items2show.Add(parsedCategory);

            // Create the toolStrip items.
            DropDownItems.Clear();
            foreach (ICategory category in items2show)
            {
                // Add a standard menu sort of item ..
                ToolStripMenuItem toolStripItemCategory = new ToolStripMenuItem(category.DisplayName, category.ColorPresetPreview);
                toolStripItemCategory.Tag = category;
                DropDownItems.Add(toolStripItemCategory);
            }

            // Runs before the separator is added: the foreach casts every item to
            // ToolStripMenuItem and would throw on a ToolStripSeparator.
            foreach (ToolStripMenuItem toolStripItem in DropDownItems)
            {
                ICategory category = (ICategory)toolStripItem.Tag;
                toolStripItem.Checked = getSelectedCollection().Contains(category);
            }

            DropDownItems.Add(new ToolStripSeparator());
            // This entry has no category Tag, so clicking it takes the clearing branch in
            // OnDropDownItemClicked.
            DropDownItems.Add(Resources.UI.Controls.ToolStripControls_base.SelectNone);
            refreshHeader();
        }

        public ICollection<ICategory> SelectedItems { get { return selectedItems; } }

        void refreshHeader()
        {
            ICollection<ICategory> collection = getSelectedCollection();
            if (collection.Count > 0)
            {
                List<string> names = new List<string>(collection.Count);
                List<Image> images = new List<Image>(collection.Count);
                foreach (ICategory category in collection)
                {
                    names.Add(category.DisplayName);
                    images.Add(category.ColorPresetPreview);
                }
                // The canvas is the first preview's width times the count: three 16x16 previews
                // give a 48x16 bitmap, drawn at x = 0, 16 and 32. Previews larger than the first
                // are clipped.
                Bitmap canvas = new Bitmap(images[0].Width * images.Count, images[0].Height);
                using (Graphics canvasGraphics = Graphics.FromImage(canvas))
                {
                    for (int i = 0; i < images.Count; i++)
                        canvasGraphics.DrawImageUnscaled(images[i], i * images[0].Width, 0);
                    Image = canvas;
                    OriginalText = string.Join(", ", names.ToArray());
                }
            }
            else
            {
                Image = null;
                OriginalText = Resources.UI.Controls.ToolStripControls_base.NoCategory;
            }
        }

        public event EventHandler<EventArgs> SelectionChanged;

        protected virtual void OnSelectionChanged(EventArgs e)
        {
            if (this.SelectionChanged != null)
                this.SelectionChanged(this, e);
        }

        private void dataGrid_CellNeedBackgroundColor(object sender, DataGridCellNeedBackgroundColorEventArgs e)
        {
            bool selected = false;
            foreach (ICategory category in getSelectedCollection())
            {
                if (category.Equals(e.BoundObject))
                {
                    selected = true;
                    break;
                }
            }

            if (selected)
                e.Color = Color.FromArgb(255 - (255 - SystemColors.Highlight.R) / 3, 255 - (255 - SystemColors.Highlight.G) / 3, 255 - (255 - SystemColors.Highlight.B) / 3);
        }

        /// <summary>
        /// Return selected items collection or creates and returns
        /// a new collection when the collection does not exists.
        /// </summary>
        /// <returns><see cref="ICollection{ICategory}"/> with selected items.</returns>
        ICollection<ICategory> getSelectedCollection()
        {
            // Without a source, each call returns a new empty CategoryList, so additions made
            // through it are not kept.
            return selectedItems ?? new CategoryList();
        }

        #region Text accessors

        [Category("Appearance")]
        [Browsable(true)]
        [Description("Gets and sets the maximum text length. (0 = unlimited)")]
        public int MaxTextLength
        {
            get
            {
                return maxTextLength;
            }
            set
            {
                maxTextLength = value;
                refreshText();
            }
        }
        int maxTextLength = 0;

        public string OriginalText
        {
            get
            {
                return originalText;
            }
            set
            {
                originalText = value;
                refreshText();
            }
        }
        string originalText;

        void refreshText()
        {
            // With maxTextLength 10 and "Work, Personal" (14 characters), the text becomes the
            // first 7 characters plus "…", giving "Work, P…". A limit of 0 leaves the text whole.
            int ellipseLeft = Math.Max(maxTextLength - 3, 0); // There is + 3 dots added when ellipsed
            if (maxTextLength > 0 && originalText.Length > maxTextLength)
                Text = string.Format("{0}…", originalText.Substring(0, ellipseLeft));
            else
                Text = originalText;
        }

        #endregion

        #region Protected virtual DropDownItemClicked

        protected override void OnDropDownItemClicked(ToolStripItemClickedEventArgs e)
        {
            ToolStripMenuItem clickedItem = e.ClickedItem as ToolStripMenuItem;

            if (clickedItem != null)
            {
                ICategory category = clickedItem.Tag as ICategory;
                if (category != null)
                {
                    // Toggles membership of the clicked category and keeps the check mark in step
                    // with the collection.
                    if (!getSelectedCollection().Contains(category))
                    {
                        getSelectedCollection().Add(category);
                        clickedItem.Checked = true;
                    }
                    else
                    {
                        getSelectedCollection().Remove(category);
                        clickedItem.Checked = false;
                    }
                }
                else
                {
                    // The tagless entry empties the collection and unchecks every menu item.
                    getSelectedCollection().Clear();
                    foreach (ToolStripItem toolStripItem in DropDownItems)
                    {
                        ToolStripMenuItem dropDownItem = toolStripItem as ToolStripMenuItem;
                        if (dropDownItem != null)
                        {
                            dropDownItem.Checked = false;
                        }
                    }
                }
                // The header is refreshed and SelectionChanged is raised after every menu item
                // click.
                refreshHeader();
                OnSelectionChanged(EventArgs.Empty);
            }
            // The base handler runs for every click, including clicks on the separator, which skip
            // the refresh above.
            base.OnDropDownItemClicked(e);
        }
        #endregion

    }
}
