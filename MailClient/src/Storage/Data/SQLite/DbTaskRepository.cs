/*
 * Adapts the shared schedule repository to task items by supplying task-specific table names,
 * attachment type and category parent type.
 */
using System.Diagnostics.Contracts;
using MailClient.Db;
using ContractData = System.Diagnostics.Contracts.Contract;

namespace MailClient.Storage.Data.SQLite
{
	/// <summary>
	/// SQLite implementation of the task item repository.
	/// </summary>
	class DbTaskRepository : DbScheduleRepository
	{
		public DbTaskRepository(Compactor compactor) : base(compactor, "task_index", "task_data", "TaskItems", "TaskItemContents", "TaskAttendees", AttachmentsItemType.Task) { }

		/// <summary>
		/// Categories stored through this repository are recorded under the task parent type.
		/// </summary>
		protected override Categories.CategoryParentTypes categoryRepositoryParentType { get { return MailClient.Categories.CategoryParentTypes.Task; } }
	}
}
