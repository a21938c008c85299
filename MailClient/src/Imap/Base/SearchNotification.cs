using System;
using System.Collections.Generic;
using System.Globalization;

namespace MailClient.Imap.Base
{
	/// <summary>
	/// The message numbers (or UIDs) that a SEARCH found.
	/// </summary>
	public sealed class SearchNotification : Notification
	{
		private readonly List<uint> messageNumbers = new List<uint>();

		public SearchNotification(string line)
			: base("SEARCH")
		{
			foreach (string number in line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
			{
				uint value;
				// A trailing "(MODSEQ n)" of CONDSTORE is not a message number.
				if (uint.TryParse(number, NumberStyles.None, CultureInfo.InvariantCulture, out value))
					messageNumbers.Add(value);
				else
					break;
			}
		}

		public IList<uint> MessageNumbers
		{
			get { return this.messageNumbers; }
		}
	}
}
