/*
 * Turns a category collection into a sortable key, the category IDs in collection order written in
 * invariant culture and joined by commas. LocalizeCategories reverses this: it parses each ID and
 * looks it up in CategoriesManager. It returns the display names of the categories that still
 * exist, joined with ", ".
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace MailClient.Storage.Application.Categories
{
	/// <summary>
	/// Sorting helper for categories. 
	/// </summary>
	static class CategorySort
	{
		public static IComparable GetCategorySortKey(MailClient.Categories.ItemCategoryCollection categories)
		{
			var idArray = new string[categories.Count];
			int idArrayIndex = 0;
			foreach (MailClient.Categories.ICategory category in categories)
			{
				idArray[idArrayIndex++] = category.ID.ToString(CultureInfo.InvariantCulture);
			}

			return string.Join(",", idArray);
		}

		public static IComparable LocalizeCategories(IComparable idListObject)
		{
			// The argument must be a string, or the cast throws. The empty key returns early
			// because Split would yield one empty element, which ulong.Parse rejects.
			if ((string)idListObject == string.Empty)
			{
				return string.Empty;
			}

			string idList = (string) idListObject;
			var idArray = idList.Split(new[] { ',' });
			var names = new List<string>(idArray.Length);
		
			for (int i = 0; i < idArray.Length; i++)
			{
				var category = MailClient.Categories.CategoriesManager.Instance.GetCategory(ulong.Parse(idArray[i], CultureInfo.InvariantCulture));
				// IDs with no matching category are skipped, so "3,7" with category 7 missing
				// gives only the name of category 3.
				if (category != null)
				{
					names.Add(category.DisplayName);
				}
			}

			return string.Join(", ", names.ToArray());
		}
	}
}
