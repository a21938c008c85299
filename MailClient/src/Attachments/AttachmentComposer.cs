/*
 * Holds one attachment either as a byte array buffered in memory, filled by the stream and copy
 * constructors, or as a path or URI kept by the string constructor and read only on demand. Size,
 * ContentStream and both Save overloads check the buffered bytes first, then a local source file,
 * and otherwise report zero length or an empty stream. File-system failures while reading are
 * rethrown as OperationException carrying the localized message. Each ContentStream read opens a
 * fresh stream that the caller must dispose, which Save(Stream) does.
 */
using System;
using System.IO;

using MailClient.Utils;
using MailExceptions;

namespace MailClient.Attachments
{
	public class AttachmentComposer : IAttachment
	{
		#region constructors

		/// <summary>
		/// The source string goes to sourceFilename for Local attachments and to referenceUri for
		/// every other type; nothing is read until Size or ContentStream is used.
		/// </summary>
		public AttachmentComposer(AttachmentType attachmentType, string filename, string description, string source, IAttachmentsItem parentItem)
		{
			this.attachmentType = attachmentType;
			this.filename = filename;
			this.description = description;

			if (attachmentType == AttachmentType.Local) {
				this.sourceFilename = source;
			}
			else {
				this.referenceUri = source;
			}

			this.parentItem = parentItem;
		}

		public AttachmentComposer(AttachmentType attachmentType, string filename, string description, Stream contentStream, IAttachmentsItem parentItem)
		{
			this.attachmentType = attachmentType;
			this.filename = filename;
			this.description = description;
			var memoryStream = new MemoryStream();
			// The whole input stream is read into memory here, so Size and ContentStream later
			// ignore the attachment type and never go back to the original source.
			Utils.Utils.CopyStream(contentStream, memoryStream);
			this.bytes = memoryStream.ToArray();
			this.size = bytes.Length;
			this.parentItem = parentItem;
		}

		/// <summary>
		/// Chaining through the stream constructor buffers the other attachment's content, so a
		/// Local source file is read once at this point. The reference URI is copied afterwards
		/// because the stream constructor does not set it.
		/// </summary>
		public AttachmentComposer(IAttachment attachment)
			: this(attachment.AttachmentType, attachment.Filename, attachment.Description, attachment.ContentStream, attachment.ParentItem)
		{
			this.referenceUri = attachment.ReferenceUri;
		}

		#endregion constructors

		#region IAttachment implementation

		/// <summary>
		/// Type of attachment file or file reference
		/// </summary>
		public AttachmentType AttachmentType
		{
			get
			{
				return attachmentType;
			}
		}

		/// <summary>
		/// File name of the attachment
		/// </summary>
		public string Filename
		{
			get
			{
				return filename;
			}
			set
			{
				filename = value;
			}
		}

		/// <summary>
		/// Size of the attachment
		/// </summary>
		public long Size
		{
			get
			{
				if (bytes != null) {
					return size;
				}
				try {
					if (this.AttachmentType == AttachmentType.Local) {
						// The length is read from disk on every call, so it follows changes made
						// to the file after construction.
						return new FileInfo(sourceFilename).Length;
					}
					return 0;
				}
				catch (SystemException ex) {
					throw new OperationException(string.Format(Resources.Attachments_base.CannotGetAttachmentSize, ex.Message));
				}
			}
		}

		/// <summary>
		/// Description of the attachment
		/// </summary>
		public string Description
		{
			get
			{
				return description;
			}
			set
			{
				description = value;
			}
		}

		/// <summary>
		/// Content stream of the attachment
		/// </summary>
		public Stream ContentStream
		{
			get
			{
				if (bytes != null) {
					return new MemoryStream(bytes);
				}
				try {
					if (this.AttachmentType == AttachmentType.Local) {
						// Read sharing lets other code open the same file for reading while this
						// stream is held.
						return new FileStream(sourceFilename, FileMode.Open, FileAccess.Read, FileShare.Read);
					}
					return new MemoryStream();
				}
				catch (SystemException ex) {
					throw new OperationException(string.Format(Resources.Attachments_base.CannotLoadAttachment, ex.Message));
				}
			}
		}

		/// <summary>
		/// URI reference to the attachment
		/// </summary>
		public string ReferenceUri
		{
			get
			{
				return referenceUri;
			}
		}

		/// <summary>
		/// Instance of the messages item which has this attachment
		/// </summary>
		public IAttachmentsItem ParentItem
		{
			get
			{
				return parentItem;
			}
		}

		#endregion IAttachment implementation

		#region public methods

		public void Save(string fileName)
		{
			if (fileName == null) {
				throw new ArgumentNullException("fileName");
			}
			// File.Create overwrites an existing file of that name.
			using (Stream fileStream = File.Create(fileName)) {
				this.Save(fileStream);
			}
		}

		public void Save(Stream outputStream)
		{
			using (Stream sourceStream = this.ContentStream) {
				Utils.Utils.CopyStream(sourceStream, outputStream);
			}
		}

		#endregion public methods

		#region DataMembers

		private AttachmentType attachmentType;
		private string filename;
		private string sourceFilename;
		private long size;
		private string description;
		/// <summary>
		/// When non-null, these bytes take precedence over sourceFilename in Size, ContentStream
		/// and Save.
		/// </summary>
		private byte[] bytes;
		private string referenceUri;
		private IAttachmentsItem parentItem;

		#endregion DataMembers
	}
}
