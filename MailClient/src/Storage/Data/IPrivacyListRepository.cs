/*
 * Privacy list storage contract: generic repository operations, a by-name field update on an
 * untyped object, and adding or removing list entries. AddPrivacyItem takes IPrivacyItem values
 * and returns PrivacyItemRepositoryItem values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MailClient;
using MailClient.IM;
using MailClient.Storage;
using MailClient.Storage.Application;
using MailClient.Storage.Data.Kernel;

namespace MailClient.Storage.Data
{
	public interface IPrivacyListRepository : IRepository<IPrivacyListRepositoryItem>, IRepositoryBase, IDisposable
	{
		void UpdateField(object obj, string fieldName);

		IEnumerable<PrivacyItemRepositoryItem> AddPrivacyItem(IPrivacyListRepositoryItem parentItem, IEnumerable<IPrivacyItem> items, List<PrivacyItemRepositoryItem> targetList);

		void RemovePrivacyItem(PrivacyItemRepositoryItem privacyItem);
	}
}
