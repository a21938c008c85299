using System.Collections.Generic;
using MailClient.Collections;

namespace MailClient.Storage.Data
{
    /// <summary>
    /// Represents a list of <see cref="CategoryRelation"/> objects.
    /// </summary>
    public class CategoryRelationList : SortedList<CategoryRelation>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CategoryRelationList"/> class.
        /// </summary>
        public CategoryRelationList() : base(new CategoryRelationComparer()) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="CategoryRelationList"/> class.
        /// </summary>
        /// <param name="size">The size.</param>
        public CategoryRelationList(int size) : base(new CategoryRelationComparer(), size) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="CategoryRelationList"/> class.
        /// </summary>
        /// <param name="source">The source.</param>
        public CategoryRelationList(ICollection<CategoryRelation> source) : base(new CategoryRelationComparer(), source) { }



        /// <summary>
        /// Initializes a new instance of the <see cref="CategoryRelationList"/> class.
        /// </summary>
        /// <param name="source">The source.</param>
        private CategoryRelationList(CategoryRelationList source) : base(source) { }



        /// <summary>
        /// Returns a readonly copy of this list.
        /// Since a copy is made each time, the targeted method should preferably save
        /// this list to a variable and enumerate over that.
        /// </summary>
        /// <returns></returns>
        public CategoryRelationList AsReadOnly()
        {
            // This goes through the private constructor, the only one that passes no new
            // CategoryRelationComparer to the base. Every call allocates a separate list.
            return new CategoryRelationList(this);
        }
    }
}
