using System;
using System.Collections.Generic;

namespace MailClient.Categories
{
	/// <summary>
	/// Orders categories by priority, then by display name without regard to case, then by id, so
	/// two different categories never compare equal.
	/// </summary>
	[Serializable]
	public class CategoryComparer : IComparer<ICategory>
	{
		public int Compare(ICategory x, ICategory y)
		{
			if (ReferenceEquals(x, y))
				return 0;
			if (x == null)
				return -1;
			if (y == null)
				return 1;

			int result = x.Priority.CompareTo(y.Priority);
			if (result == 0)
				result = string.Compare(x.DisplayName, y.DisplayName, StringComparison.CurrentCultureIgnoreCase);
			if (result == 0)
				result = x.ID.CompareTo(y.ID);

			return result;
		}
	}
}
