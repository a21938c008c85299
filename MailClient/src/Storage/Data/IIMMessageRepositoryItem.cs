/*
 * Stored instant message. Every member declared here is get-only, so through this interface only
 * the inherited AccountId can be changed.
 */
using System;
using MailClient.Contact;
using MailClient.IM;

namespace MailClient.Storage.Data
{
	public interface IIMMessageRepositoryItem : IRepositoryItemWithAccount, IRepositoryItem
	{
		ulong UserIMId { get; }

		IMType IMType { get; }

		string UserUIN { get; }

		IMFlags Flags { get; }

		MessageType Type { get; }

		DateTime Time { get; }

		string Thread { get; }

		string Subject { get; }

		string Message { get; }
	}
}
