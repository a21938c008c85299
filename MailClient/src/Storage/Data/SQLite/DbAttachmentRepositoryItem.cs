using System;
using System.IO;

using MailClient.Alias;
using MailClient.Attachments;

namespace MailClient.Storage.Data.SQLite
{
	/// <summary>
	/// Implementation of attachment item that can be stored in <see cref="DbAttachmentRepository"/> storage.
	/// </summary>
	internal class DbAttachmentRepositoryItem : AttachmentRepositoryItem
	{
		/// <summary>
		/// The store this item belongs to.
		/// </summary>
		internal DbAttachmentRepository store;

		/// <summary>
		/// Syncing object for thread-safe loading.
		/// </summary>
		private object instanceLock = new object();

		/// <summary>
		/// Instantiates new <see cref="DbAttachmentRepositoryItem"/> item.
		/// </summary>
		/// <param name="oid">
		/// An object identification in the repository.
		/// </param>
		/// <param name="store">
		/// An storage that contains the attachment.
		/// </param>
		/// <param name="attachmentsItemOid">
		/// An ID of an attachments item that contains this attachment.
		/// </param>
		/// <param name="type">
		/// A type of an attachments item that contains this attachment.
		/// </param>
		/// <param name="attachmentType">
		/// A type of this attachment.
		/// </param>
		/// <param name="filename">
		/// A name of the attached file.
		/// </param>
		/// <param name="size">
		/// A size of the attached file.
		/// </param>
		/// <param name="description">
		/// A description of the attached file.
		/// </param>
		/// <param name="referenceUri">
		/// A reference to an external message containing the referenced message.
		/// </param>
		/// <param name="content">
		/// A content of the attached file.
		/// </param>
		public DbAttachmentRepositoryItem(
			ulong oid,
			DbAttachmentRepository store,
			ulong attachmentsItemOid,
			AttachmentsItemType type,
			AttachmentType attachmentType,
			string filename,
			long size,
			string description,
			string referenceUri,
			byte[] content)
			: base(
				oid,
				attachmentsItemOid,
				type,
				attachmentType,
				filename,
				size,
				description,
				referenceUri,
				content)
		{
			// The store is kept so content left out at construction can be loaded on demand later.
			this.store = store;
		}

		/// <summary>
		/// Instantiates new <see cref="DbAttachmentRepositoryItem"/> item.
		/// </summary>
		/// <param name="oid">
		/// An object identification in the repository.
		/// </param>
		/// <param name="store">
		/// An storage that contains the attachment.
		/// </param>
		/// <param name="item">
		/// A <see cref="IAttachmentRepositoryItem"/> to copy the data from.
		/// </param>
		public DbAttachmentRepositoryItem(
			ulong oid,
			DbAttachmentRepository store,
			IAttachmentRepositoryItem item)
			: base(
				oid,
				item.AttachmentsItemOid,
				item.Type,
				item.AttachmentType,
				item.Filename,
				item.Size,
				item.Description,
				item.ReferenceUri,
				item.Content)
		{
			this.store = store;
		}

		/// <summary>
		/// Content is loaded lazily: when the array is still null the store is asked to fill it
		/// before a stream is made.
		/// </summary>
		public override Stream ContentStream
		{
			get
			{
				// Loading runs only while content is null, so once filled the store is not asked
				// again. instanceLock is not taken here, so two threads may both trigger a load.
				if (content == null)
					this.store.LoadAttachmentContent(this);
				// Checked again after loading, since the store may leave content null; the caller
				// then gets an empty stream.
				return (content != null) ? new MemoryStream(content) : Stream.Null;
			}
		}

		/// <summary>
		/// Creates a copy of this object, but does not import into any repository.
		/// </summary>
		/// <returns>
		/// An instance of <see cref="AttachmentRepositoryItem"/> that is a copy of this object.
		/// </returns>
		public override IRepositoryItem Copy()
		{
			// Content not yet loaded is loaded first, since the copy has no store to load it from.
			if (content == null)
				this.store.LoadAttachmentContent(this);
			return new AttachmentRepositoryItem(0,
				AttachmentsItemOid,
				Type,
				AttachmentType,
				Filename,
				Size,
				Description,
				ReferenceUri,
				this.content);
		}
	}
}
