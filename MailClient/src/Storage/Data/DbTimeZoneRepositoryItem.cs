using System;
using MailClient.Util;

namespace MailClient.Storage.Data
{
	/// <summary>
	/// A <see cref="TimeZoneRepositoryItem"/> implementation that is attached to a <see cref="Database"/> and
	/// that contains time zone data.
	/// </summary>
	public class DbTimeZoneRepositoryItem : TimeZoneRepositoryItem
	{
		/// <summary>
		/// Basic constructor.
		/// </summary>
		/// <param name="oid">The <see cref="IRepositoryItem.Oid"/> of this instance.</param>
		/// <param name="timeZoneHash">The hash id of the timezone represented by this object.</param>
		/// <param name="timeZone">A <see cref="byte"/>-array containing the actual data.</param>
		public DbTimeZoneRepositoryItem(ulong oid, byte[] timeZoneHash, byte[] timeZone)
			: base(oid, timeZoneHash, timeZone)
		{
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <remarks>
		/// This constructor copies the supplied <paramref name="timeZone"/>
		/// </remarks>
		/// <param name="oid">The <see cref="IRepositoryItem.Oid"/> of the <paramref name="timeZone"/>.</param>
		/// <param name="timeZone">The <see cref="ITimeZoneRepositoryItem"/> whose data this object wraps.</param>
		public DbTimeZoneRepositoryItem(ulong oid, ITimeZoneRepositoryItem timeZone)
			: base(oid, timeZone.TimeZoneHash, timeZone.TimeZone)
		{
		}

        /// <summary>
        /// Abstract method that allows an <see cref="IRepositoryItem"/> to create a copy of itself.
        /// </summary>
        /// <returns>A <see cref="TimeZoneRepositoryItem"/> while will not be registered in any <see cref="IRepository"/>object.</returns>
        public override IRepositoryItem Copy()
        {
            // The copy is a plain TimeZoneRepositoryItem, not a DbTimeZoneRepositoryItem, even
            // when called on this subclass. It carries the same Oid, hash and time zone data, and
            // it is not attached to any database or registered in any repository.
            return new TimeZoneRepositoryItem(this.Oid, this.TimeZoneHash, this.TimeZone);
        }
    }
}
