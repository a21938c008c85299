using System;

namespace MailClient.Recurrence
{
    /// <summary>
    /// The recurrence frequency.
    /// </summary>
    [Serializable]
    public enum RecurrenceFrequency
	{
		/// <summary>
		/// No recurrence.
		/// </summary>
		NoRecurrence = 0,
		
		/// <summary>
		/// Secondly
		/// </summary>
		Secondly = 1,
		
		/// <summary>
		/// Minutely (every minute)
		/// </summary>
		Minutely = 2,

		/// <summary>
		/// Hourly (every hour)
		/// </summary>
		Hourly = 3,
		
		/// <summary>
		/// Daily (every day).
		/// </summary>
		Daily = 4,
		
		/// <summary>
		/// Weekly (every week).
		/// </summary>
		Weekly = 5,

		/// <summary>
		/// Monthly (every month).
		/// </summary>
		Monthly = 6,

		/// <summary>
		/// Yearly (every year).
		/// </summary>
		Yearly = 7
	}
}
