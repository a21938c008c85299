/*
 * Builds a time zone description from a stored repository item, using its Oid as the id and
 * parsing its stored TimeZone bytes as iCalendar data.
 */
using System;
using MailClient.iCalendar;
using MailClient.Storage.Data;

namespace MailClient.Storage.Application.TimeZone
{
	public class TimeZoneItem : MailClient.TimeZone.TimeZoneInfo
	{
		internal TimeZoneItem(ITimeZoneRepositoryItem storageItem) :
			base((long)storageItem.Oid, new iCalendar.TimeZone(new CalendarStreamReader(new System.IO.MemoryStream(storageItem.TimeZone)), true))
		{ }
	}
}
