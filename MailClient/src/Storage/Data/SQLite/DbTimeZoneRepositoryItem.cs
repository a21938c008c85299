/*
 * A time-zone record loaded from the database under a row id. Copy returns a plain
 * TimeZoneRepositoryItem with id 0 that holds the same hash and data arrays.
 */
namespace MailClient.Storage.Data.SQLite
{
	internal class DbTimeZoneRepositoryItem : TimeZoneRepositoryItem
	{
		public DbTimeZoneRepositoryItem(ulong oid, byte[] timeZoneHash, byte[] timeZone) : base(oid, timeZoneHash, timeZone)
		{
		}

		public DbTimeZoneRepositoryItem(ulong oid, ITimeZoneRepositoryItem timeZone) : base(oid, timeZone.TimeZoneHash, timeZone.TimeZone)
		{
		}

		public override IRepositoryItem Copy()
		{
			return new TimeZoneRepositoryItem(0, TimeZoneHash, TimeZone);
		}
	}
}
