/*
 * Event repository on SQLite that passes its table names and the Event attachment type to the
 * shared schedule repository, and files its categories under Calendar.
 */
using MailClient.Categories;

namespace MailClient.Storage.Data.SQLite
{
	internal class DbEventRepository : DbScheduleRepository
	{
		public DbEventRepository(Compactor compactor) : base(compactor, "event_index", "event_data", "EventItems", "EventItemContents", "EventAttendees", AttachmentsItemType.Event)
		{
		}

		protected override CategoryParentTypes categoryRepositoryParentType
		{
			get { return CategoryParentTypes.Calendar; }
		}
	}
}
