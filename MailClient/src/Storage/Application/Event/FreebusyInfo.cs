using System;
using System.Collections.Generic;
using MailClient.Schedule;
using MailClient.Schedule.Recurrence;
using MailClient.Schedule.Freebusy;
using MailClient.Storage.Query;
using MailClient.Storage.Application.Event;
using MailClient.Accounts;

namespace MailClient.Storage.Application.Event {
	/// <summary>
	/// Provides information for freebusy calculation from event collection
	/// </summary>
	public class FreebusyInfo : IFreebusyInfo {

		private EventItemCollection eventCollection;

		/// <summary>
		/// Creates FreebusyInfo class instance which provides information for freebusy calculation of a given event folder
		/// </summary>
		/// <param name="eventCollection">Collection of events</param>
		public FreebusyInfo(EventItemCollection eventCollection) {
			this.eventCollection = eventCollection;
		}

		#region IFreebusyInfo Members

		/// <summary>
		/// Gets freebusy information from the start date to the end date.
		/// </summary>
		/// <param name="startLocal">Start date</param>
		/// <param name="endLocal">End date</param>
		/// <returns>Enumeration of Freebusy interface of IFreebusy objects</returns>
		public IEnumerable<IFreebusy> GetFreebusyInformation(DateTime startLocal, DateTime endLocal) {
			// prepare folder
			QueryCondition condition =
				new BooleanQuery(true,
					// intervals overlap (double convertion to include unknown time zones)
					new BooleanQuery(false,
						new BooleanQuery(true, // local time
							new FieldQuery("startTzId", "-2"),
							new DateQuery("startUtc", DateTime.MinValue, endLocal)),
						new BooleanQuery(true, // utc time
							new NotQuery(new FieldQuery("startTzId", "-2")),
							new DateQuery("startUtc", DateTime.MinValue, endLocal.ToUniversalTime()))),
					new BooleanQuery(false,
						new BooleanQuery(true, // local time
							new FieldQuery("endTzId", "-2"),
							new DateQuery("endUtc", startLocal, DateTime.MaxValue)),
						new BooleanQuery(true, // utc time
							new NotQuery(new FieldQuery("endTzId", "-2")),
							new DateQuery("endUtc", startLocal.ToUniversalTime(), DateTime.MaxValue))));

			Folder folder = eventCollection.Folder.CreateFilteredFolder(new QueryDefinition(condition));

			folder.EventItems.Boundaries = new TimeInterval[] { new TimeInterval(startLocal, endLocal) };

			// fetch items
			List<IFreebusyPeriod> list = new List<IFreebusyPeriod>();
			foreach (EventItem i in folder.EventItems) {
				if (i.Transparency == ScheduleTransparency.Opaque) // opaque means busy
					list.Add(new FreebusyPeriod(i.StartUtc, i.StartLocal, i.EndUtc, i.EndLocal,
						new FreebusyType(StandardFreebusyType.Busy)));
			}

			return new Freebusy[] { new Freebusy(startLocal.ToUniversalTime(), endLocal.ToUniversalTime(), list) };
		}

		/// <summary>
		/// Returns freebusy information for the given account
		/// </summary>
		/// <param name="account">Account for which should be the freebusy returned</param>
		/// <returns>Freebusy information for the given account</returns>
		public static IFreebusyInfo GetAccountFreebusyInfo(MailAccount account) {
			List<string> accountUids = new List<string>();
			
			accountUids.Add(account.Configuration.ConfigurationUID.ToString());
			
			foreach ( IAccount acc in account.MailConfiguration.Accounts )
				accountUids.Add(acc.Configuration.ConfigurationUID.ToString());
			
			return Storage.Application.Folder.AllItems.CreateFilteredFolder
				( new QueryDefinition( new ListQuery( "account", accountUids ) ) ).EventItems.FreebusyInformation;
		
		}
		#endregion
	}

}
