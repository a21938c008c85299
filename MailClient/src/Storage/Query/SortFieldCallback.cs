/*
 * Delegate that maps one IComparable value to another.
 */
using System;

namespace MailClient.Storage.Query
{
	public delegate IComparable SortFieldCallback(IComparable item);
}
