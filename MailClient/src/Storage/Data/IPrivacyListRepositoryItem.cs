/*
 * Stored privacy list with a get-only name, flags and its entries. Its AddPrivacyItem takes a
 * parent list argument as well as the entries.
 */
using System;
using System.Collections.Generic;
using MailClient.IM;

namespace MailClient.Storage.Data
{
	public interface IPrivacyListRepositoryItem : IRepositoryItemWithAccount, IRepositoryItem
	{
		string Name { get; }

		PrivacyListFlags Flags { get; set; }

		ICollection<PrivacyItemRepositoryItem> Items { get; }

		IEnumerable<PrivacyItemRepositoryItem> AddPrivacyItem(IPrivacyListRepositoryItem parentItem, IEnumerable<IPrivacyItem> items);

		void RemovePrivacyItem(PrivacyItemRepositoryItem privacyItem);
	}
}
