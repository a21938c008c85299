/*
 * Stored attachment record. It points to its owner through AttachmentsItemOid and Type, and
 * exposes its content both as a Stream and as a byte array.
 */
using System;
using System.IO;

namespace MailClient.Storage.Data
{
	public interface IAttachmentRepositoryItem : IRepositoryItem
	{
		ulong AttachmentsItemOid { get; }

		AttachmentsItemType Type { get; }

		Attachments.AttachmentType AttachmentType { get; }

		string Filename { get; set; }

		long Size { get; set; }

		string Description { get; set; }

		string ReferenceUri { get; }

		Stream ContentStream { get; }

		byte[] Content { get; }
	}
}
