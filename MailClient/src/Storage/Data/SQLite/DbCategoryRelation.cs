using System;
using MailClient.Categories;

namespace MailClient.Storage.Data.SQLite
{
  /// <summary>
	/// Category relationship class.
	/// </summary>
	class DbCategoryRelation : CategoryRelation
	{
        #region Data

        /// <summary>
        /// These fields are internal so storage code in this assembly can set them directly. The
        /// public properties are read-only.
        /// </summary>
        internal ulong parentOid;   // 8 B
        internal CategoryParentTypes parentType;   // 4 B

        #endregion

        #region Main methods

        /// <summary>
		/// Initializes a new instance of the <see cref="DbCategoryRelation"/> class.
		/// </summary>
		/// <param name="oid">The oid.</param>
        /// <param name="parentOid">The parent oid.</param>
        /// <param name="parentType">The parent type.</param>
		/// <param name="item">The source category relation.</param>
		public DbCategoryRelation(ulong oid, ulong parentOid, CategoryParentTypes parentType, CategoryRelation item)
			: base(oid, item)
        {
            // The parent fields are assigned after the base constructor has run.
            this.parentOid = parentOid;
            this.parentType = parentType;
		}

        /// <summary>
		/// Initializes a new instance of the <see cref="DbCategoryRelation"/> class.
		/// </summary>
		/// <param name="oid">The oid.</param>
		/// <param name="parentOid">The parent oid.</param>
		/// <param name="parentType">The parent type.</param>
        /// <param name="category">The category.</param>
        /// <param name="flags">The flags.</param>
        public DbCategoryRelation(ulong oid, ulong parentOid, CategoryParentTypes parentType, ICategoryRepositoryItem category, CategoryRelationshipFlags flags)
			: base(oid, category, flags)
        {
            this.parentOid = parentOid;
            this.parentType = parentType;
		}

        /// <summary>
        /// Gets the parent oid.
        /// </summary>
        /// <value>The parent oid.</value>
        public ulong ParentOid
        {
            // Copy does not carry these values. It returns a plain CategoryRelation with oid 0 and
            // only Category and Flags.
            get { return parentOid; }
        }

        /// <summary>
        /// Gets the parent type.
        /// </summary>
        /// <value>The parent type.</value>
        public CategoryParentTypes ParentType
        {
            get { return parentType; }
        }

        #endregion

        #region IRepositoryItem Members

        /// <summary>
		/// Copies this instance. Identity is removed.
		/// </summary>
		/// <returns></returns>
		public override IRepositoryItem Copy()
		{
            // Do not copy the lazy load values
            return new CategoryRelation(0, Category, Flags);
		}

		#endregion
	}
}
