/*
 * Wraps one IMailRepositoryItem held in dataObject and exposes it as an IMail and a categorised
 * item. The constructors build that record from an IMail and derive the HasAttachments flag from
 * its attachments. After that, flag changes all pass through the Flags setter, which saves the
 * flags column and notifies the folder's synchronizer. When the folder's synchronizer is an
 * IMailItemSynchronizer, MimeStructure hands out MailPartAdaptor wrappers whose streams and URLs
 * come from that synchronizer. Category relations change through the Add, Modify and Remove
 * overrides, and GetKeyFromObject supplies sort keys.
 */
using System;
using System.Collections.Generic;
using System.Text;

using MailClient.Storage.Data;
using MailClient.Mail;
using MailClient.Accounts;
using MailClient.Storage.Query;
using MailClient.Storage.Application.Folders;
using MailClient.Storage.Application.Categories;
using MailClient.Utils;
using System.IO;
using MailClient.Storage.Synchronization;
using MailClient.Categories;
using CategoryRelation = MailClient.Storage.Data.CategoryRelation;

namespace MailClient.Storage.Application.Mail
{
	/// <summary>
	/// Encapsulates the properties of one mail item.
	/// </summary>
	[Serializable]
	public class MailItem : Item<MailItem, IMailRepositoryItem>, IMail, ICategoriesItem
	{
		/// <summary>
		/// Created on first use by CategoryRelations; Remove only notifies it once it exists.
		/// </summary>
		protected ItemCategoryRelationsCollection<MailItem, IMailRepositoryItem> categoryRelations;
		/// <summary>
		/// Created on first use by the Categories getter.
		/// </summary>
		protected ItemCategoryCollection categories;

		/// <summary>
		/// Initializes a <see cref="MailItem"/> from repository data.
		/// </summary>
		/// <param name="storageItem">
		/// Contains the mail data.
		/// </param>
		internal MailItem(Folder folder, IMailRepositoryItem storageItem)
			: base(folder, storageItem)
		{
			
		}

		/// <summary>
		/// Builds an item whose flags and type are both Deleted, with minimum dates, an empty
		/// subject, one fixed address in every sender role, empty recipient lists, an empty MIME
		/// part and the fallback account's configuration id.
		/// </summary>
		public MailItem()
		{
			MailAddress dummyAddress = new MailAddress("dummy@example.org");

			this.dataObject = new MailRepositoryItem(new MailEnvelope(DateTime.MinValue, "", dummyAddress, dummyAddress, dummyAddress, new MailAddressCollection(), new MailAddressCollection(), new MailAddressCollection(), null, ""), MimePart.Empty, MailFlags.Deleted, MailType.Deleted, 0L, 0L, TimeSpan.MinValue, AccountManager.Instance.FallbackMailAccount.Configuration.ConfigurationUID, 0UL, null, null, 0UL, 0UL, DateTime.MinValue, null);
		}

		/// <summary>
		/// Initializes a <see cref="MailItem"/> from an <see cref="IMail"/>.
		/// </summary>
		/// <param name="mail">
		/// The mail to create a <see cref="MailItem"/> from.
		/// </param>
		/// <param name="account">
		/// The <see cref="MailClient.Accounts.IAccount"/> associated with this <see cref="MailItem"/>.
		/// </param>
		/// <param name="type">
		/// The <see cref="MailType"/> of this <see cref="MailItem"/>.
		/// </param>
		/// <param name="receivedDate">
		/// When the mail was received by the account.
		/// </param>
		/// <param name="operationsPerformed">
		/// A bit-encoded flat indicating what operations have been performed on this item (read, replied et al).
		/// </param>
		/// <param name="uniqueId">
		/// A unique '<see cref="String"/>-id'.
		/// </param>
		/// <param name="versionId">
		/// A unique id indicating the version of one unique id.
		/// </param>
		/// <param name="categories">
		/// The categories relations to use.
		/// </param>
		public MailItem(IMail mail, IAccount account, MailType type, DateTime receivedDate, long operationsPerformed, TimeSpan editTime, string uniqueId, string versionId, ICollection<ICategory> categories)
		{
			// HasAttachments is the only flag set here, and only when a MailView of the mail finds
			// at least one attachment.
			this.dataObject = new MailRepositoryItem(mail.Envelope, mail.MimeStructure, (new MailView(mail).Attachments.Count > 0) ? MailFlags.HasAttachments : MailFlags.None, type, mail.Size, operationsPerformed, editTime, account.Configuration.ConfigurationUID, 0UL, uniqueId, versionId, 0UL, 0UL, receivedDate, buildCategoryRelations(categories));
		}

		/// <summary>
		/// Initializes a <see cref="MailItem"/> from an <see cref="IMail"/>.
		/// </summary>
		/// <param name="mail">
		/// The mail to create a <see cref="MailItem"/> from.
		/// </param>
		/// <param name="account">
		/// The <see cref="MailClient.Accounts.IAccount"/> associated with this <see cref="MailItem"/>.
		/// </param>
		/// <param name="type">
		/// The <see cref="MailType"/> of this <see cref="MailItem"/>.
		/// </param>
		/// <param name="receivedDate">
		/// When the mail was received by the account.
		/// </param>
		/// <param name="uniqueId">
		/// A unique '<see cref="String"/>-id'.
		/// </param>
		/// <param name="versionId">
		/// A unique id indicating the version of one unique id.
		/// </param>
		/// <param name="categories">
		/// The categories relations to use.
		/// </param>
		public MailItem(IMail mail, IAccount account, MailType type, DateTime receivedDate, object uniqueId, object versionId, ICollection<ICategory> categories)
		{
			// Same as the overload above, but with no operations performed and a zero edit time.
			this.dataObject = new MailRepositoryItem(mail.Envelope, mail.MimeStructure, (new MailView(mail).Attachments.Count > 0) ? MailFlags.HasAttachments : MailFlags.None, type, mail.Size, 0L, TimeSpan.Zero, account.Configuration.ConfigurationUID, 0UL, uniqueId, versionId, 0UL, 0UL, receivedDate, buildCategoryRelations(categories));
		}		

		/// <summary>
		/// Initializes a <see cref="MailItem"/> from an <see cref="IMail"/>.
		/// </summary>
		/// <param name="mail">
		/// The mail to create a <see cref="MailItem"/> from.
		/// </param>
		/// <param name="receivedDate">
		/// When the mail was received by the account.
		/// </param>
		/// <param name="uniqueId">
		/// A unique '<see cref="String"/>-id'.
		/// </param>
		/// <param name="versionId">
		/// A unique id indicating the version of one unique id.
		/// </param>
		/// <param name="categories">
		/// The categories relations to use.
		/// </param>
		public MailItem(IMail mail, DateTime receivedDate, string uniqueId, string versionId, ICollection<ICategory> categories)
		{
			// When the source is already a MailItem, its stored fields are reused instead of being
			// derived again.
			MailItem copy = mail as MailItem;

			if (copy != null)
			{
				// On this path, flags, type, size, operations, edit time and account come from the
				// source item. The uniqueId and versionId arguments are not used, and null is
				// stored for both. Categories come from the argument, not from the source.
				this.dataObject = new MailRepositoryItem(copy.Envelope, copy.MimeStructure, copy.Flags, copy.Type, copy.Size, copy.OperationsPerformed, copy.EditTime, copy.Account.Configuration.ConfigurationUID, 0UL, null, null, 0UL, 0UL, receivedDate, buildCategoryRelations(categories));
			}
			else
			{
				// A plain IMail gets type Undefined and the fallback account, and its
				// HasAttachments flag is derived as in the other constructors.
				this.dataObject = new MailRepositoryItem(mail.Envelope, mail.MimeStructure, (new MailView(mail).Attachments.Count > 0) ? MailFlags.HasAttachments : MailFlags.None, MailType.Undefined, mail.Size, 0L, TimeSpan.Zero, AccountManager.Instance.FallbackMailAccount.Configuration.ConfigurationUID, 0UL, uniqueId, versionId, 0UL, 0UL, receivedDate, buildCategoryRelations(categories));
			}
		}

		/// <summary>
		/// A MailItem source keeps its received date; any other mail gets the current UTC time. Ids
		/// and categories are null, so the relation list starts empty.
		/// </summary>
		public MailItem(IMail mail)
			: this(mail, (mail is MailItem) ? ((MailItem)mail).ReceivedDate : DateTime.UtcNow, null, null, null)
		{
			
		}
		#region IMail Members
		public IAccount Account
		{
			// The stored account id is a string parsed with int.Parse, so a non-numeric id throws
			// FormatException here.
			get { return AccountManager.Instance.LocalAccounts.GetAccountById(int.Parse(dataObject.AccountId)); }
		}

		public MailFlags Flags
		{
			get
			{
				return dataObject.Flags;
			}
			set
			{
				// Assigning the current value does nothing: there is no repository write and no
				// synchronizer call.
				if (dataObject.Flags != value)
				{
					// The HasAttachments bit is fixed at construction. For example, turning it on
					// for an item built with None throws an OperationException, and no flags are
					// changed.
					if ((dataObject.Flags & MailFlags.HasAttachments) != (value & MailFlags.HasAttachments))
						throw new MailExceptions.OperationException(MailClient.Resources.Storage.Application.Mail.InvalidOperation);

					// A copy is taken before the change, so the pair holds the live record, which
					// gets the new flags, and a copy with the old flags, for the synchronizer.
					RepositoryItemPair<IMailRepositoryItem> actionPair = new RepositoryItemPair<IMailRepositoryItem>(dataObject, dataObject.Copy() as IMailRepositoryItem);

					dataObject.Flags = value;

					// An Oid of 0 means there is no stored row to update, so the change stays in
					// memory only.
					if (dataObject.Oid != 0)
					{
						IMailRepository mailRep = Repository as IMailRepository;

						if (mailRep != null)
						{
							// Only the flags field is written back to the repository.
							mailRep.ModifyItem<IMailRepositoryItem>(dataObject, "flags");

							// The synchronizer is told about the change only when the item has a
							// folder whose mail collection has a synchronizer.
							if (Folder != null && folder.MailItems.ItemSynchronizer != null)
							{
								folder.MailItems.ItemSynchronizer.Modify(Folder, new RepositoryItemPair <IMailRepositoryItem>[] { actionPair }, new string[] { "flags" });
							}
						}
					}
				}
			}
		}

		public MailType Type
		{
			get { return dataObject.Type; }
		}


		/// <summary>
		/// This is the inverse of HasBeenRead. The setter goes through Flags, so it is stored and
		/// synchronized like any other flag change.
		/// </summary>
		public bool IsUnread
		{
			get { return ((dataObject.Flags & MailFlags.HasBeenRead) == 0); }
			set { if (value) Flags &= ~MailFlags.HasBeenRead; else Flags |= MailFlags.HasBeenRead; }
		}

		public bool Flagged
		{
			get { return ((Flags & MailFlags.Flagged) != 0); }
			set { if (value) Flags |= MailFlags.Flagged; else Flags &= ~MailFlags.Flagged; }
		}

		public bool HasAttachments
		{
			get { return ((Flags & MailFlags.HasAttachments) != 0); }
		}

		/// <summary>
		/// Gets a subset of <see cref="Flags"/>:.
		/// <see cref="MailFlags.HasBeenRead"/>,
		/// <see cref="MailFlags.RepliedTo"/> and
		/// <see cref="MailFlags.Forwarded"/>.
		/// </summary>
		public MailFlags ActionFlags
		{
			get
			{
				// RepliedTo and Forwarded count only on read mail. For example, flags of RepliedTo
				// alone give None, while HasBeenRead|RepliedTo gives both bits back. This value is
				// also the Icon sort key.
				if ((Flags & MailFlags.HasBeenRead) != 0)
					return Flags & (MailFlags.HasBeenRead | MailFlags.Forwarded | MailFlags.RepliedTo);
				else
					return MailFlags.None;
			}
		}

		public IMailEnvelope Envelope
		{
			get
			{
				return dataObject.Envelope;
			}
		}

        /// <summary>
        /// Gets the mime structure of this message.
        /// </summary>
		/// <remarks>If this part is built of multiple subparts, then all sub-streams will be replaced by synchronizer streams</remarks>
		public IMimePart MimeStructure
		{
			get
			{
				// Each call creates a new adaptor. Without a synchronizer of this kind, the stored
				// structure is returned as it is.
				if (this.Folder != null && folder.MailItems.ItemSynchronizer is IMailItemSynchronizer)
				{
					return new MailPartAdaptor(this, dataObject.Structure);
				}
				
				return dataObject.Structure;
			}
		}

		public MailHeaderDictionary Headers
		{
			// Because this goes through MimeStructure, the headers may be read from the
			// synchronizer's header stream.
			get { return MimeStructure.Headers; }
		}

		public long Size
		{
			get { return dataObject.Size; }
		}

		public long OperationsPerformed
		{
			get { return dataObject.OperationsPerformed; }
		}

		public TimeSpan EditTime
		{
			get { return dataObject.EditTime; }
		}

		public DateTime ReceivedDate
		{
			get { return dataObject.ReceivedDate; }
		}

		#region NESTED_CLASS MailPartAdaptor
		/// <summary>
		/// Passes every MIME property through to the wrapped part, but fetches header, content and
		/// encoded streams and the URL from the folder's IMailItemSynchronizer. The synchronizer is
		/// looked up on each access, so the adaptor falls back to the stored part's streams when
		/// the item has no folder or the synchronizer has changed.
		/// </summary>
		private class MailPartAdaptor : IMimePartWithUrl
		{
			MailItem item;
			IMimePart basePart;

			public MailPartAdaptor(MailItem item, IMimePart basePart)
			{
				this.item = item;
				this.basePart = basePart;		
			}

			#region IMimePart Members

			public MailHeaderDictionary Headers
			{
				get
				{
					Stream headerStream = HeaderStream;

					// A non-seekable stream is copied fully into memory and rewound, so the
					// dictionary always gets a seekable stream positioned at the start.
					if(!headerStream.CanSeek)
					{
						MemoryStream buffer = new MemoryStream();
						Utils.Utils.CopyStream(headerStream, buffer);

						buffer.Position = 0;

						headerStream = buffer;
					}

					return new MailHeaderDictionary(headerStream);
				}
			}

			public Stream HeaderStream
			{
				get
				{
					if (item.Folder != null) 
					{
						IMailItemSynchronizer sync = item.folder.MailItems.ItemSynchronizer as IMailItemSynchronizer;

						if (sync != null)
						{
							// The cast throws InvalidCastException if the wrapped part is not an
							// IStoredMimePart. The part's string form is passed as a further
							// argument.
							return sync.GetItemHeader(item.Folder, item.dataObject, (IStoredMimePart)basePart, basePart.ToString());
						}
					}

					return basePart.HeaderStream;
				}
			}

			public Stream ContentStream
			{
				get
				{
					if (item.Folder != null) 
					{
						IMailItemSynchronizer sync = item.folder.MailItems.ItemSynchronizer as IMailItemSynchronizer;

						if (sync != null)
						{
							// The final argument is false here and true in EncodedStream; that is
							// the only difference between the two requests.
							return sync.GetItemContent(item.Folder, item.dataObject, (IStoredMimePart)basePart, basePart.ToString(), false);
						}
					}
					
					return basePart.ContentStream;
				}
			}

			public Stream EncodedStream
			{
				get
				{
					// A multipart body is rebuilt rather than fetched. It is the content stream,
					// then for each subpart a CRLF, "--" and the boundary, a CRLF, its headers and
					// its encoded body, and finally the closing delimiter. For example, with
					// boundary b and one subpart: content, "\r\n--b\r\n", headers, body,
					// "\r\n--b--\r\n".
					if (ContentType.Type.Equals("multipart", StringComparison.OrdinalIgnoreCase))
					{
						string boundary = ContentType.Boundary;

						MailClient.Mail.Streams.AggregatedStream stream = new MailClient.Mail.Streams.AggregatedStream();

						stream.AddStream(ContentStream);
						// Subparts are adaptors too, so each nested header and body stream also
						// comes from the synchronizer.
						foreach (IMimePart part in Subparts)
						{
							stream.AddStream(new System.IO.MemoryStream(System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n")));
							stream.AddStream(part.HeaderStream);
							stream.AddStream(part.EncodedStream);
						}

						stream.AddStream(new System.IO.MemoryStream(System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n")));

						return stream;
					}
					else
					{
						if (item.Folder != null)
						{
							IMailItemSynchronizer sync = item.folder.MailItems.ItemSynchronizer as IMailItemSynchronizer;

							if (sync != null)
							{
								return sync.GetItemContent(item.Folder, item.dataObject, (IStoredMimePart)basePart, basePart.ToString(), true);
							}
						}
					}
		
					return basePart.EncodedStream;
				}
			}

			public IList<IMimePart> Subparts
			{
				get
				{
					// A new list of new adaptors is built on every call, so changing the returned
					// list does not change the wrapped part.
					List<IMimePart> subparts = new List<IMimePart>(basePart.Subparts.Count);

					foreach (IMimePart part in basePart.Subparts)
					{
						subparts.Add(new MailItem.MailPartAdaptor(item, part));
					}

					return subparts;
				}
			}

			public ContentType ContentType
			{
				get { return basePart.ContentType; }
			}

			public string ContentId
			{
				get { return basePart.ContentId; }
			}

			public string ContentDescription
			{
				get { return basePart.ContentDescription; }
			}

			public ContentTransferEncoding ContentTransferEncoding
			{
				get { return basePart.ContentTransferEncoding; }
			}

			public string ContentMD5
			{
				get { return basePart.ContentMD5; }
			}

			public ContentDisposition ContentDisposition
			{
				get { return basePart.ContentDisposition; }
			}

			public IList<string> ContentLanguage
			{
				get { return basePart.ContentLanguage; }
			}

			public string ContentLocation
			{
				get { return basePart.ContentLocation; }
			}

			public long ContentLength
			{
				get { return basePart.ContentLength; }
			}

			#endregion

			#region IMimePartWithUrl Members

			public Uri GetUrl()
			{
				if (item.Folder != null)
				{
					IMailItemSynchronizer sync = item.folder.MailItems.ItemSynchronizer as IMailItemSynchronizer;

					if (sync != null)
					{
						// Returns null when there is no folder or no IMailItemSynchronizer, so
						// callers must handle a missing URL.
						return sync.GetItemUri(item.Folder, item.dataObject, basePart, basePart.ToString());
					}
				}

				return null;
			} 

			#endregion
		} 
		#endregion

		public Uri GetUrl()
		{
			if (this.Folder != null) 
			{
				IMailItemSynchronizer sync = folder.MailItems.ItemSynchronizer as IMailItemSynchronizer;
					
				if (sync != null)
				{
					// Asks for the URL of the whole message; the adaptor asks for the URL of a
					// single part.
					return sync.GetItemUri(this.Folder, dataObject);
				}	
			}

			return null;
		}  	
		#endregion

		#region ICategoriesItem Members

		public CategoryParentTypes CategoryParentType
		{
			get { return CategoryParentTypes.Email; }
		}

		public ItemCategoryCollection Categories
		{
			get
			{
				if (categories == null)
					categories = new ItemCategoryCollection(this);
            
				return categories;
			}
		}

		public ICollection<MailClient.Categories.ICategoryRelation> CategoryRelations
		{
			get
			{
				if (categoryRelations == null)
					categoryRelations = new ItemCategoryRelationsCollection<MailItem, Data.IMailRepositoryItem>(this);

				return categoryRelations;
			}
		}
		#endregion

		#region AGGREGATE OPERATIONS

		/// <summary>
		/// Only category relation items are supported here; any other updated object throws
		/// NotImplementedException.
		/// </summary>
		protected override void Modify(ItemUpdateAction  action)
		{
			if (action.UpdatedObject is CategoryRelationItem<MailItem, IMailRepositoryItem>)
			{
				(action.UpdatedObject as CategoryRelationItem<MailItem, IMailRepositoryItem>).Modify(action);
			}
			else
				throw new NotImplementedException();
		}

		protected override void Add(ItemUpdateAction action)
		{
			if (action.UpdatedObject is CategoryRelationItem<MailItem, IMailRepositoryItem>)
			{
				CategoryRelationItem<MailItem, IMailRepositoryItem> item = action.UpdatedObject as CategoryRelationItem<MailItem, IMailRepositoryItem>;

				// The record returns the relations it added. Each one is written back into the
				// relation item and its parent is set to this mail, so the last relation returned
				// is the one that remains.
				foreach (Data.CategoryRelation newRelation in this.dataObject.AddCategoryRelation(new Data.CategoryRelation[] { item.dataObject }))
				{
					item.dataObject = newRelation;
					item.parentItem = this;
				}
			}
			else
			{
				throw new NotImplementedException();
			}
        }

		protected override void Remove(ItemUpdateAction action)
		{
			if (action.UpdatedObject is CategoryRelationItem<MailItem, IMailRepositoryItem>)
			{
				CategoryRelationItem<MailItem, IMailRepositoryItem> item = action.UpdatedObject as CategoryRelationItem<MailItem, IMailRepositoryItem>;

				// The relation is removed from the record first. The lazily built collection is
				// told only if it has already been created.
				this.dataObject.RemoveCategoryRelation(new Data.CategoryRelation[] { item.dataObject });

				if (categoryRelations != null)
					categoryRelations.DependentObjectRemoved(item.dataObject);
			}
			else
			{
				throw new NotImplementedException();
			}
		}

		/// <summary>
		/// A null collection gives an empty list. Otherwise each category gets a relation with oid
		/// 0, in enumeration order.
		/// </summary>
		public static CategoryRelationList buildCategoryRelations(ICollection<ICategory> categories)
		{
			if (categories == null)
				return new CategoryRelationList();

			CategoryRelationList datalist = new CategoryRelationList(categories.Count);

			foreach (ICategory cat in categories)
			{
				datalist.Add(new CategoryRelation(0UL, cat));
			}

			return datalist;
		}
		#endregion

		public override IComparable GetKeyFromObject(SortField field)
		{
			// With no sort field, the key is the record's Oid.
			if (field == null)
				return DataObject.Oid;
			
			if (field.Expression.Equals(MailSort.From.Expression))
			{
				// The key is the address alone when there is no display name; otherwise it is
				// "Name <Address>".
				if (string.IsNullOrEmpty(Envelope.From.Name))
					return Envelope.From.Address;
				else
					return string.Concat(Envelope.From.Name, " <", Envelope.From.Address, ">");
			}
			if (field.Expression.Equals(MailSort.To.Expression))
			{
				// Mail with no recipients sorts under the empty string; otherwise only the first
				// recipient counts.
				if (Envelope.To.Count == 0)
					return string.Empty;

				if (string.IsNullOrEmpty(Envelope.To[0].Name))
					return Envelope.To[0].Address;
				else
					return string.Concat(Envelope.To[0].Name, " <", Envelope.To[0].Address, ">");
			}
			if (field.Expression.Equals(MailSort.Subject.Expression))
				return Envelope.Subject.ToLowerInvariant();
			if (field.Expression.Equals(MailSort.Account.Expression))
				return Account.Configuration.ConfigurationUID;
			if (field.Expression.Equals(MailSort.Importance.Expression))
				return (int)Envelope.Importance;
			// The key is the masked bit as an int, which is either 0 or the bit's value, so items
			// with and without the flag form two groups.
			if (field.Expression.Equals(MailSort.HasAttachments.Expression))
				return (int)(Flags & MailFlags.HasAttachments);
			if (field.Expression.Equals(MailSort.Flagged.Expression))
				return (int)(Flags & MailFlags.Flagged);
			if (field.Expression.Equals(MailSort.Size.Expression))
				return Size;
			if (field.Expression.Equals(MailSort.OriginationDate.Expression))
				return Envelope.OriginationDate;
			if (field.Expression.Equals(MailSort.ReceivedDate.Expression))
				return ReceivedDate;
			if (field.Expression.Equals(MailSort.Icon.Expression))
				return (int)ActionFlags;
			if (field.Expression.Equals(MailSort.Folder.Expression))
				return FolderSort.GetFolderSortKey(Folder);
            if (field.Expression.Equals(MailSort.Category.Expression))
                return CategorySort.GetCategorySortKey(Categories);
            
			// Any other sort field throws NotImplementedException.
			throw new NotImplementedException();
		}
		
	}
}
