/*
 * Fetches an iCalendar document from a configured URL, parses it, and returns its free/busy
 * component as the single item of a lazily run sequence.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;

using MailClient.iCalendar;
using MailClient.Contact;
using MailExceptions;

namespace MailClient.Schedule.Freebusy
{
	public class FreebusyInfo : IFreebusyInfo
	{
		private string url;

		public FreebusyInfo()
		{
		}

		public FreebusyInfo(string url)
		{
			this.url = url;
		}

		#region IFreebusyInfo Members

		/// <summary>
		/// Because this is an iterator, the URL check, download and parsing run only when the
		/// result is first enumerated, and their exceptions surface there.
		/// </summary>
		public IEnumerable<IFreebusy> GetFreebusyInformation(DateTime startLocal, DateTime endLocal)
		{
			if (url == null)
			{
				throw new OperationException("No data source to obtain freebusy information from");
			}

			Calendar calendar;
			try
			{
				WebClient wc = new WebClient();
				using (Stream stream = new MemoryStream(wc.DownloadData(url), false))
				{
					calendar = new Calendar(stream);
				}
			}
			catch (SystemException e)
			{
				throw new OperationException(string.Format("Error when retrieving freebusy information: {0}", e.Message));
			}

			// A missing VFREEBUSY component, or one not of the Freebusy type, ends in an exception
			// rather than an empty sequence.
			MailClient.iCalendar.Freebusy item = calendar.Components.Find("VFREEBUSY") as MailClient.iCalendar.Freebusy;
			if (item != null)
			{	
				yield return new Freebusy(item);
				yield break;
			}

			throw new OperationException(string.Format("Error when retrieving freebusy information: {0}", "The server didn't return any free busy information"));
		}

		#endregion
	}
}
