/*
 * Holds a time zone's stored bytes and their hash as a repository record. The arrays are kept and
 * returned as given, and Copy makes a record with id 0 that shares them, so a change to an array
 * shows through every record that holds it.
 */
namespace MailClient.Storage.Data
{
	public class TimeZoneRepositoryItem : RepositoryItem, ITimeZoneRepositoryItem
	{
		private byte[] timeZoneHash;
		private byte[] timeZone;

		public TimeZoneRepositoryItem(byte[] timeZoneHash, byte[] timeZone) : this(0, timeZoneHash, timeZone)
		{
		}

		public TimeZoneRepositoryItem(ulong oid, byte[] timeZoneHash, byte[] timeZone) : base(oid)
		{
			this.timeZoneHash = timeZoneHash;
			this.timeZone = timeZone;
		}

		#region ITimeZoneRepositoryItem Members

		public byte[] TimeZoneHash
		{
			get { return timeZoneHash; }
		}

		public byte[] TimeZone
		{
			get { return timeZone; }
		}

		public override IRepositoryItem Copy()
		{
			return new TimeZoneRepositoryItem(0, timeZoneHash, timeZone);
		}
		#endregion
	}
}
