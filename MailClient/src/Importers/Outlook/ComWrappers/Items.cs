/*
 * Wraps an Outlook Items COM collection, exposing its count and letting callers iterate over the
 * raw item objects with foreach.
 */
using System.Collections;
using System.Collections.Generic;
using MO = Microsoft.Office.Interop.Outlook;

namespace MailClient.Importers.Outlook.ComWrappers
{
	public class Items : AutoReleaseComObject<MO.Items>, IEnumerable<object>
	{
		public Items(MO.Items items) : base(items)
		{
		}

		public int Count
		{
			get { return ComObject.Count; }
		}

		public IEnumerator<object> GetEnumerator()
		{
			// Items are yielded lazily and unwrapped, exactly as the COM collection returns them.
			foreach(object item in (IEnumerable)ComObject)
			{
				yield return item;
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
