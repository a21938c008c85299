/*
 * Presents a stored category record (ICategoryRepositoryItem) as an ICategory and writes each real
 * change back through the category repository. The constructors either wrap an existing record or
 * build a new CategoryRepositoryItem. For a new record, CreateFlags packs the label, system,
 * localize and parent-type bits into one flag word. Every setter compares with the current value
 * first and calls Repository.ModifyItem, naming the changed field, only when the value actually
 * differs. The localization key and the colour preview image are cached lazily, and equality and
 * hashing depend on the record ID alone.
 */
using System;
using System.Drawing;
using MailClient.Categories;
using MailClient.Storage.Data;
using MailClient.UI.Themes;
using MailClient.Resources.Storage.Application;

namespace MailClient.Storage.Application.Categories {
    public class CategoryItem : ICategory {
        /// <summary>
        /// Shared placeholder category with no colour, priority -1 and only the Localize flag
        /// besides Default; it is built through the protected constructor, so it gets its own new
        /// CategoryRepositoryItem.
        /// </summary>
        public static CategoryItem Null = new CategoryItem("Unspecified", String.Empty, null, -1, CategoryObjectFlags.Localize);
        protected ICategoryRepository repository;
        protected ICategoryRepositoryItem dataObject;
        protected Image colorPresetPreviewCache = null;
        private string localizationKeyCache = null;
        private CategoryParentTypeCollection parentTypeCollection = null;

        #region ** initialization
        /// <summary>
        /// Every instance fetches the repository from RepositoryFactory here, including the ones
        /// built by the chained constructors below.
        /// </summary>
        internal CategoryItem(ICategoryRepositoryItem dataObject) {
            this.dataObject = dataObject;
            repository = RepositoryFactory.CategoryRepository;
        }

        /// <summary>
        /// The boolean options and the parent types are folded into one CategoryObjectFlags value
        /// before the record is created.
        /// </summary>
        public CategoryItem(string name, string fixedName, ColorPreset colorPreset, int priority, bool isLabel, bool isSystemCategory, bool isLocalizable, ICategoriesParentTypeCollection parentType)
            : this(name, fixedName, colorPreset, priority, CreateFlags(isLabel, isSystemCategory, isLocalizable, parentType)) {
        }

        protected CategoryItem(string name, string fixedName, ColorPreset colorPreset, int priority, CategoryObjectFlags flags)
            : this(new CategoryRepositoryItem(flags, name, fixedName, colorPreset, priority)) {
        }

        /// <summary>
        /// Copies the values of any ICategory into a new record, so the copy's ID comes from that
        /// new record and not from the source category.
        /// </summary>
        public CategoryItem(ICategory category)
            : this(category.Name, category.FixedName, category.ColorPreset, category.Priority, category.IsLabel, category.IsSystemCategory, category.IsLocalizable, category.ParentType) {
        }
        #endregion

        #region ** properties

        /// <summary>
        /// CategoryItemCollection.Add replaces the record through this setter with the one the
        /// repository returns, so the ID reflects the stored record.
        /// </summary>
        internal ICategoryRepositoryItem DataObject {
            get { return dataObject; }
            set { dataObject = value; }
        }


        #region ICategory Members

        public int ID {
            get { return (int) DataObject.Oid; }
        }

        public string Name {
            get {
                return DataObject.Name;
            }
            set {
                // Labels keep their name: assignments are silently ignored.
                if (this.IsLabel) { return; }
                if (Name != value) {
                    // A user-chosen name is no longer a localization key, so localization is
                    // turned off first; this can cause a "flags" write before the "name" write.
                    IsLocalizable = false;
                    DataObject.Name = value;
                    Repository.ModifyItem(DataObject, "name");
                }
            }
        }

        public string FixedName {
            get { return DataObject.FixedName; }
        }

        public string DisplayName {
            get {
                if (IsLocalizable) {
                    if (localizationKeyCache == null) {
                        // The key is derived from the name once and reused, e.g. "Personal Items"
                        // becomes "Personal_Items" and "Work/Home" becomes "Work_Home".
                        localizationKeyCache = Name.Replace(' ', '_').Replace('/', '_');
                    }
                    return Categories_localization.GetLocalizedName(localizationKeyCache);
                }
                return Name;
            }
            set {
                // The comparison is against the localized text, so assigning the text already
                // shown changes nothing; any other value goes through Name and so disables
                // localization.
                if (DisplayName != value) {
                    Name = value;
                }
            }
        }


        public ColorPreset ColorPreset {
            get { return DataObject.ColorPreset; }
            set {
                if (ColorPreset != value) {
                    DataObject.ColorPreset = value;
                    // Drops the cached image so the next ColorPresetPreview read rebuilds it from
                    // the new preset.
                    colorPresetPreviewCache = null;
                    Repository.ModifyItem(DataObject, "color");
                }
            }
        }

        public Image ColorPresetPreview {
            get {
                // The image is built on first read and reused until ColorPreset changes; with no
                // preset the property returns null.
                if (colorPresetPreviewCache == null && ColorPreset != null) {
                    colorPresetPreviewCache = ColorPreset.CreatePreview(16);
                }
                return colorPresetPreviewCache;
            }
        }

        public int Priority {
            get { return DataObject.Priority; }
            set {
                if (Priority != value) {
                    DataObject.Priority = value;
                    Repository.ModifyItem(DataObject, "priority");
                }
            }
        }

        public bool IsLabel {
            // Each of the three flag properties tests a single bit of Flags, and their setters go
            // through Flags, so toggling one persists the whole flag word once.
            get { return (Flags & CategoryObjectFlags.Label) > 0; }
            set {
                if (value) {
                    Flags |= CategoryObjectFlags.Label;
                }
                else {
                    Flags &= ~CategoryObjectFlags.Label;
                }
            }
        }

        public bool IsSystemCategory {
            get { return (Flags & CategoryObjectFlags.System) > 0; }
            set {
                if (value) {
                    Flags |= CategoryObjectFlags.System;
                }
                else {
                    Flags &= ~CategoryObjectFlags.System;
                }
            }
        }

        public bool IsLocalizable {
            get { return (Flags & CategoryObjectFlags.Localize) > 0; }
            set {
                if (value) {
                    Flags |= CategoryObjectFlags.Localize;
                }
                else {
                    Flags &= ~CategoryObjectFlags.Localize;
                }
            }
        }

        public ICategoriesParentTypeCollection ParentType {
            get {
                if (parentTypeCollection == null) {
                    // Created on first access and bound to this item, then reused for later reads.
                    parentTypeCollection = new CategoryParentTypeCollection(this);
                }
                return parentTypeCollection;
            }
        }

        public CategoryObjectFlags Flags {
            get { return DataObject.Flags; }
            set {
                // Only a changed flag word is stored, so setting a bit that is already set causes
                // no repository write.
                if (value != Flags) {
                    DataObject.Flags = value;
                    Repository.ModifyItem(DataObject, "flags");
                }
            }
        }
        #endregion

        protected ICategoryRepository Repository {
            get { return repository; }
        }
        #endregion

        /// <summary>
        /// Starts from Default and ORs in one bit per true option, e.g. isLabel true with only
        /// Email checked gives Default | Label | Email.
        /// </summary>
        private static CategoryObjectFlags CreateFlags(bool isLabel, bool isSystemCategory, bool isLocalizable, ICategoriesParentTypeCollection parentTypeCollection) {
            CategoryObjectFlags flags = CategoryObjectFlags.Default;

            if (isLabel) {
                flags |= CategoryObjectFlags.Label;
            }

            if (isSystemCategory) {
                flags |= CategoryObjectFlags.System;
            }

            if (isLocalizable) {
                flags |= CategoryObjectFlags.Localize;
            }

            // Indexes the collection for each of the four parent types, so parentTypeCollection
            // must not be null.
            if (parentTypeCollection[CategoryParentTypes.Calendar]) {
                flags |= CategoryObjectFlags.Calednar;
            }

            if (parentTypeCollection[CategoryParentTypes.Contact]) {
                flags |= CategoryObjectFlags.Contact;
            }

            if (parentTypeCollection[CategoryParentTypes.Email]) {
                flags |= CategoryObjectFlags.Email;
            }

            if (parentTypeCollection[CategoryParentTypes.Task]) {
                flags |= CategoryObjectFlags.Task;
            }
            return flags;
        }

        /// <summary>
        /// Two wrappers around the same stored record are equal even if they are distinct
        /// instances; any object that is not a CategoryItem is unequal.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj is CategoryItem) {
                if (((CategoryItem)obj).ID == ID) {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Uses the same ID as Equals, so equal items hash alike.
        /// </summary>
        public override int GetHashCode() {
            return ID;
        }

        /// <summary>
        /// Returns the localized name when Localize is set, so lists show the same text as
        /// DisplayName.
        /// </summary>
        public override string ToString() {
            return DisplayName;
        }
    }
}
