/*
 * Caches time zones by id in one process-wide instance, loading them from the time zone repository
 * on demand and adding new ones to it. RetrieveTimeZone maps ids to zones and StoreTimeZone maps
 * zones to stored entries; both fill the same dictionary under instanceLock, which also guards
 * creation of the instance.
 */
using System;
using System.Collections.Generic;
using MailClient.Storage.Data;
using System.Text;

namespace MailClient.Storage.Application.TimeZone
{
	using TimeZoneInfo = MailClient.TimeZone.TimeZoneInfo;

	/**
	 * Thread-safe singleton class to satisfy TimeZone cache storage.
	 */
	public class TimeZoneRegistry
	{
		private static TimeZoneRegistry instance;
		/// <summary>
		/// Set in the static constructor so it exists before Instance first locks on it.
		/// </summary>
		private static object instanceLock;

		private MailClient.Storage.Data.ITimeZoneRepository timeZoneRepository;

		public static TimeZoneRegistry Instance
		{
			get
			{
				lock (instanceLock)
				{
					if (instance == null)
						instance = new TimeZoneRegistry();

					return instance;
				}
			}
		}

		static TimeZoneRegistry()
		{
			instanceLock = new object();
		}

		Dictionary<Int64, TimeZoneInfo> timeZones = new Dictionary<Int64, TimeZoneInfo>();
		
		private TimeZoneRegistry()
		{
			this.timeZoneRepository = MailClient.Storage.Data.RepositoryFactory.TimeZoneRepository;
		}

		public TimeZoneInfo RetrieveTimeZone(Int64 timeZoneId)
		{
			// -1 and -2 map to the fixed UTC and floating zones, and the local zone's id maps to
			// the local zone, without touching the cache or repository.
			if (timeZoneId == -1L || timeZoneId == -2L)
				return (timeZoneId == -1L) ? TimeZoneInfo.Utc : TimeZoneInfo.Floating;

			if (timeZoneId == TimeZoneInfo.Local.TimeZoneId)
				return TimeZoneInfo.Local;

			lock (instanceLock)
			{
				TimeZoneInfo timeZone;
				// On a cache miss the repository is asked by id; an unknown id is not cached and
				// returns null.
				if (!timeZones.TryGetValue(timeZoneId, out timeZone))
				{
					ITimeZoneRepositoryItem timeZoneItem = timeZoneRepository.FindByOid((UInt64)timeZoneId);
					if (timeZoneItem != null)
					{
						timeZone = new TimeZoneItem(timeZoneItem);
						timeZones[timeZoneId] = timeZone;
					}
				}
				return timeZone;
			}
		}

		public TimeZoneInfo StoreTimeZone(TimeZoneInfo timeZone)
		{
			if (!timeZone.PersistTimeZone)
				return timeZone;

			lock (instanceLock)
			{
				TimeZoneInfo timeZoneInfo;
				if (!timeZones.TryGetValue(timeZone.TimeZoneId, out timeZoneInfo))
				{
					// try to find timezone by hashcode first, which is much faster
					ITimeZoneRepositoryItem timeZoneItem;
					// The lookup key is the four bytes of the zone's hash code; a match is cached
					// under the stored item's own Oid.
					if (timeZoneRepository.TryFindTimeZoneByHash(BitConverter.GetBytes(timeZone.GetHashCode()), out timeZoneItem))
					{
						Int64 timeZoneId = (Int64)timeZoneItem.Oid;
						if (!timeZones.TryGetValue(timeZoneId, out timeZoneInfo))
						{
							timeZoneInfo = new TimeZoneItem(timeZoneItem);
							timeZones[timeZoneId] = timeZoneInfo;
						}
						return timeZoneInfo;
					}

					// finally, create new timezone item in a store
					TimeZoneRepositoryItem timeZoneRepositoryItem = new TimeZoneRepositoryItem(
							BitConverter.GetBytes(timeZone.GetHashCode()),
							Encoding.UTF8.GetBytes(timeZone.TimeZone.Compose())
					);

					// The first created item is cached and returned; if Add yields none, the
					// method returns null.
					foreach (ITimeZoneRepositoryItem createdTimeZoneItem in timeZoneRepository.Add(new ITimeZoneRepositoryItem[] { timeZoneRepositoryItem }))
					{
						timeZoneInfo = new TimeZoneItem(createdTimeZoneItem);
						timeZones[(Int64)createdTimeZoneItem.Oid] = timeZoneInfo;
						return timeZoneInfo;
					}

					return null;
				}
				return timeZoneInfo;
			}
		}
	}
}
