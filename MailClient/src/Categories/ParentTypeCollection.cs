using System;

namespace MailClient.Categories
{
	/// <summary>
	/// Item types a category not stored yet is offered for, kept as CategoryParentTypes bits. It
	/// starts with none; a combined value such as All reads true when any of its bits is set.
	/// </summary>
	[Serializable]
	public class ParentTypeCollection : ICategoriesParentTypeCollection
	{
		private CategoryParentTypes parentTypes;

		public ParentTypeCollection()
		{
		}

		public ParentTypeCollection(CategoryParentTypes parentTypes)
		{
			this.parentTypes = parentTypes;
		}

		public bool this[CategoryParentTypes parentType]
		{
			get { return (parentTypes & parentType) != 0; }
			set
			{
				if (value)
					parentTypes |= parentType;
				else
					parentTypes &= ~parentType;
			}
		}
	}
}
