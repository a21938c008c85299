/*
 * Keeps one shared set of categories behind a single instance that the static constructor creates.
 * Initialize must run before any other member, since it creates the collection they all read;
 * calling it again replaces that collection. A lookup by name adds a missing category on the spot,
 * so GetCategory by name, GetLabel and CreateCategoryList never return null for a name.
 */
using System.Collections;
using System.Collections.Generic;
using MailClient.Storage.Application.Categories;
using MailClient.UI.Themes;
using MailClient.Utils;

namespace MailClient.Categories
{
	public sealed class CategoriesManager : IEnumerable<ICategory>
	{
		private static readonly CategoriesManager instance;

		static CategoriesManager()
		{
			instance = new CategoriesManager();
		}

		#region Class instance

		/// <summary>
		/// Guards Initialize and the find-or-add step in GetCategory by name; the other members
		/// read the collection without taking it.
		/// </summary>
		private readonly object instanceLock = new object();

		private CategoriesManager()
		{
		}

		public void Initialize()
		{
			lock (instanceLock)
			{
				categoryItemCollection = new CategoryItemCollection();
				cultureChanger = CultureChanger.Instance;
			}
		}

		public static CategoriesManager Instance
		{
			get { return instance; }
		}
		#endregion

		#region Members

		private CategoryItemCollection categoryItemCollection;
		private CultureChanger cultureChanger;
		#endregion

		#region Public methods

		public ICategory GetCategory(ulong id)
		{
			return categoryItemCollection.FindCategoryItemByOid(id);
		}

		private ICategory addCategory(string name)
		{
			return AddCategory(name, ColorPreset.Default, new ParentTypeCollection());
		}

		public ICategory AddCategory(string name, ColorPreset preset, ICategoriesParentTypeCollection collection)
		{
			CategoryItem result = new CategoryItem(name, string.Empty, preset, 0, false, false, false, collection);

			categoryItemCollection.Add(result);

			return result;
		}

		public bool RemoveCategory(ICategory category)
		{
			CategoryItem item = category as CategoryItem;

			// An object that is not a CategoryItem can't be in the collection, so the result is
			// false without searching.
			return item != null && categoryItemCollection.Remove(item);
		}

		public ICategory GetLabel(string name, CategoryParentTypes parentType)
		{
			ICategory label = GetCategory(name, parentType);

			// The flag is set on whatever GetCategory returns, so an existing category with that
			// name also becomes a label.
			label.IsLabel = true;

			return label;
		}

		public ICategory GetCategoryByFixedName(string fixedName)
		{
			if (string.IsNullOrEmpty(fixedName))
				return null;

			return categoryItemCollection.FindCategoryItemByFixedName(fixedName);
		}

		public ICategory GetCategory(string name, CategoryParentTypes parentType)
		{
			// Holding the lock across the search and the add keeps two callers from both missing a
			// name and adding it twice.
			lock (instanceLock)
			{
				if (!string.IsNullOrEmpty(name))
				{
					ICategory category = categoryItemCollection.FindCategoryItemByName(name);

					if (category != null)
						return category;
				}

				// A null or empty name skips the search and always adds a new category with the
				// default color preset and a fresh ParentTypeCollection.
				return addCategory(name);
			}
		}
		#endregion

		#region IEnumerable<ICategory> Members

		public IEnumerator<ICategory> GetEnumerator()
		{
			foreach (ICategory category in categoryItemCollection)
				yield return category;
		}
		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		#endregion

		#region Public properties

		public IEnumerable<ICategory> this[CategoryParentTypes parentType]
		{
			get
			{
				foreach (ICategory category in categoryItemCollection[parentType])
					yield return category;
			}
		}
		#endregion

		#region Other methods

		/// <summary>
		/// The result keeps the order of categoryNames. A name that repeats resolves to the same
		/// item, while each empty name adds a separate category.
		/// </summary>
		public List<ICategory> CreateCategoryList(IEnumerable<string> categoryNames, CategoryParentTypes parentType)
		{
			List<ICategory> categories = new List<ICategory>();

			foreach (string categoryName in categoryNames)
				categories.Add(GetCategory(categoryName, parentType));

			return categories;
		}

		public CategoryItem GetCategoryItem(ICategory category)
		{
			CategoryItem categoryItem = category as CategoryItem;

			if (categoryItem == null)
			{
				// Other ICategory objects are matched by ID when it is positive, and otherwise by
				// name across all parent types, which can add a category.
				if (category.ID > 0)
					categoryItem = (CategoryItem)GetCategory((ulong)category.ID);
				else
					categoryItem = (CategoryItem)GetCategory(category.Name, CategoryParentTypes.All);
			}

			return categoryItem;
		}
		#endregion
	}
}
