/*
 * Delegate that maps an item to an IComparable value used as its sort key.
 */
using System;

namespace MailClient.Storage.Application
{
	public delegate IComparable SortKeyCallback<TItem>(TItem item);
}
