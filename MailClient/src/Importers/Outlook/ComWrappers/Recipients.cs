using System.Collections;
using System.Collections.Generic;
using MO = Microsoft.Office.Interop.Outlook;

namespace MailClient.Importers.Outlook.ComWrappers
{
	/// <summary>
	/// The recipients of a mail; each Recipient handed out wraps its own COM object and is disposed
	/// by the caller.
	/// </summary>
	public class Recipients : AutoReleaseComObject<MO.Recipients>, IEnumerable<Recipient>
	{
		public Recipients(MO.Recipients recipients) : base(recipients)
		{
		}

		public int Count
		{
			get { return ComObject.Count; }
		}

		/// <summary>
		/// Indexed from one, as in Outlook.
		/// </summary>
		public Recipient this[int index]
		{
			get { return new Recipient(ComObject[index]); }
		}

		public IEnumerator<Recipient> GetEnumerator()
		{
			foreach (MO.Recipient recipient in (IEnumerable)ComObject)
			{
				yield return new Recipient(recipient);
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
