using System;
using System.IO;

using MailClient.Alias;
using MailClient.Attachments;

namespace MailClient.Storage.Data
{
	/// <summary>
	/// An item that contains an attachment in the attachment storage.
	/// </summary>
	public class AttachmentRepositoryItem : RepositoryItem, IAttachmentRepositoryItem
	{
		/// <summary>
		/// An ID of an attachments item that contains this attachment.
		/// </summary>
		protected ulong attachmentsItemOid;

		/// <summary>
		/// A type of an attachments item that contains this attachment.
		/// </summary>
		protected AttachmentsItemType type;

		/// <summary>
		/// A type of this attachment.
		/// </summary>
		protected AttachmentType attachmentType;

		/// <summary>
		/// A name of the attached file.
		/// </summary>
		protected string filename;

		/// <summary>
		/// A size of the attached file.
		/// </summary>
		protected long size;

		/// <summary>
		/// A description of the attached file.
		/// </summary>
		protected string description;

		/// <summary>
		/// A reference to an external message containing the referenced message.
		/// </summary>
		protected string referenceUri;

		/// <summary>
		/// A content of the attached file.
		/// </summary>
		internal byte[] content;

		/// <summary>
		/// Creates a new instance of <see cref="AttachmentRepositoryItem"/>.
		/// </summary>
		/// <param name="oid">
		/// An object identification in the repository.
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
		public AttachmentRepositoryItem(
			ulong oid,
			ulong attachmentsItemOid,
			AttachmentsItemType type,
			AttachmentType attachmentType,
			string filename,
			long size,
			string description,
			string referenceUri,
			byte[] content)
			: base(oid)
		{
			// Content may be null here; ContentStream then yields Stream.Null rather than failing.
			this.attachmentsItemOid = attachmentsItemOid;
			this.type = type;
			this.attachmentType = attachmentType;
			this.filename = filename;
			this.size = size;
			this.description = description;
			this.referenceUri = referenceUri;
			this.content = content;
		}

		/// <summary>
		/// Creates a new instance of <see cref="AttachmentRepositoryItem"/>.
		/// </summary>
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
		public AttachmentRepositoryItem(
			ulong attachmentsItemOid,
			AttachmentsItemType type,
			AttachmentType attachmentType,
			string filename,
			long size,
			string description,
			string referenceUri,
			byte[] content)
			: this (
				0,
				attachmentsItemOid,
				type,
				attachmentType,
				filename,
				 size,
				description,
				referenceUri,
				content)
		{ }

		/// <summary>
		/// An ID of an attachments item that contains this attachment.
		/// </summary>
		/// <remarks>
		/// May NOT be null.
		/// </remarks>
		public ulong AttachmentsItemOid
		{
			get { return attachmentsItemOid; }
		}

		/// <summary>
		/// A <see cref="AttachmentsItemType"/> of an attachments item containing the
		/// attachment.
		/// </summary>
		/// <remarks>
		/// May NOT be null.
		/// </remarks>
		public AttachmentsItemType Type
		{
			get { return type; }
		}

		/// <summary>
		/// A <see cref="AttachmentType"/> of the attachment.
		/// </summary>
		/// <remarks>
		/// May NOT be null.
		/// </remarks>
		public AttachmentType AttachmentType
		{
			get { return attachmentType; }
		}

		/// <summary>
		/// A name of the attached file.
		/// </summary>
		public string Filename
		{
			get { return filename; }
			set { filename = value; }
		}

		/// <summary>
		/// A size of the attached file.
		/// </summary>
		public long Size
		{
			get { return size; }
			set { size = value; }
		}

		/// <summary>
		/// A description of the attached file.
		/// </summary>
		public string Description
		{
			get { return description; }
			set { description = value; }
		}

		/// <summary>
		/// A reference to an external message containing the referenced message.
		/// </summary>
		public string ReferenceUri
		{
			get { return referenceUri; }
		}

		/// <summary>
		/// A content of the attached file.
		/// </summary>
		/// <remarks>
		/// May NOT be null.
		/// </remarks>
		public virtual Stream ContentStream
		{
			// Each call returns a new MemoryStream over the same array, so callers can read it
			// independently but must not expect writes to be kept apart from the shared bytes.
			// With no content an empty stream is returned, never null.
			get { return (content != null) ? new MemoryStream(content) : Stream.Null; }
		}

		/// <summary>
		/// The content of the message as the byte[] array.
		/// </summary>
		public byte[] Content
		{
			// Returns the held array itself, which may be null when content was not given or not
			// yet loaded.
			get { return this.content; }
		}

		/// <summary>
		/// Creates a copy of this object, but does not import into any repository.
		/// </summary>
		/// <returns>
		/// An instance of <see cref="AttachmentRepositoryItem"/> that is a copy of this object.
		/// </returns>
		public override IRepositoryItem Copy()
		{
			// Id 0 marks the copy as not yet in any repository. The content array is passed on as
			// is, so both items refer to the same bytes.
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
