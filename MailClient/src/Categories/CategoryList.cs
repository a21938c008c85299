using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using MailClient.Collections;

namespace MailClient.Categories
{
	/// <summary>
	/// Persists only category ids and rebuilds the categories through CategoriesManager on load, so
	/// a restored list refers to the manager's current instances.
	/// </summary>
	[Serializable]
	public class CategoryList: SortedList<ICategory>, ISerializable
	{
		public CategoryList() : base(new CategoryComparer()) {}
		public CategoryList(int size) : base(new CategoryComparer(), size) {}
		public CategoryList(System.Collections.Generic.ICollection<ICategory> source) : base(new CategoryComparer(), source) { }
		private CategoryList(CategoryList source) : base(source) {  }

		/// <summary>
		/// Ids are read back as int and widened to ulong for the lookup; GetCategory's result is
		/// added only when it is not null.
		/// </summary>
		public CategoryList(SerializationInfo info, StreamingContext context) : base(new CategoryComparer())
		{
			int[] ids = (int[])info.GetValue("category_ids", (new int[0]).GetType());
			foreach ( int id in ids )
			{
				ICategory category = CategoriesManager.Instance.GetCategory((ulong)id);
				if ( category != null )
					this.Add(category);
			}
		}

		/// <summary>
		/// The list is written in its sorted order, and the constructor above re-sorts it on load
		/// anyway.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			List<int> ids = new List<int>( this.Count );
			foreach(ICategory category in this)				
			{
				ids.Add(category.ID);
			}
			info.AddValue("category_ids", ids.ToArray());
		}
	}
}
