using System.Collections.Generic;
using MailClient.Storage;

namespace MailClient.Collections
{
	/// <summary>
	/// A list that data grids and combo boxes can bind to: it reports every change through
	/// CollectionChanged.
	/// </summary>
	public interface IBindableList<TItem> : IList<TItem>, INotifyCollectionChanged<TItem>
	{
	}
}
