namespace MailClient.Categories
{
	/// <summary>
	/// Links a category to an item not stored yet: as a category, as a label or as both.
	/// </summary>
	public class CategoryRelation : ICategoryRelation
	{
		private ICategory category;
		private bool isCategory;
		private bool isLabel;

		/// <summary>
		/// With no flags given, the relation counts as a category only.
		/// </summary>
		public CategoryRelation(ICategory category)
			: this(category, true, false)
		{
		}

		public CategoryRelation(ICategoryRelation relation)
			: this(relation.Category, relation.IsCategory, relation.IsLabel)
		{
		}

		public CategoryRelation(ICategory category, bool isCategory, bool isLabel)
		{
			this.category = category;
			this.isCategory = isCategory;
			this.isLabel = isLabel;
		}

		public ICategory Category
		{
			get { return category; }
		}

		public bool IsCategory
		{
			get { return isCategory; }
			set { isCategory = value; }
		}

		public bool IsLabel
		{
			get { return isLabel; }
			set { isLabel = value; }
		}
	}
}
