/*
 * Stored time zone: a hash and the time zone itself, both as bytes.
 */
using System;

namespace MailClient.Storage.Data
{
	public interface ITimeZoneRepositoryItem : IRepositoryItem
	{
		byte[] TimeZoneHash { get; }

		byte[] TimeZone { get; }
	}
}
