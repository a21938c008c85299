using System;
using MailClient.Storage.Data;
using MailClient.Storage.Query;
using MailClient.Storage.Synchronization;
using MailClient.Resources.Storage.Application;

namespace MailClient.Storage.Application.Mail
{
	/// <summary>
	///	A mailfolder object.
	/// </summary>	
	public class MailFolder
		: ItemFolder<MailItem, MailFolder, MailItemCollection, IMailRepositoryItem>
	{
		/// <summary>
		/// Defines the <see cref="FromSort"/> sort order.
		/// </summary>
		public static readonly SortField FromSort = new SortField("from", SortField.SortOrder.Ascending);
		/// <summary>
		/// Defines the <see cref="ToSort"/> sort order.
		/// </summary>
		public static readonly SortField ToSort = new SortField("to", SortField.SortOrder.Ascending);
		/// <summary>
		/// Defines the <see cref="SubjectSort"/> sort order.
		/// </summary>
		public static readonly SortField SubjectSort = new SortField("(lower(subject))", SortField.SortOrder.Ascending);
		/// <summary>
		/// Defines the <see cref="AccountSort"/> sort order.
		/// </summary>
		public static readonly SortField AccountSort = new SortField("account", SortField.SortOrder.Ascending);
		/// <summary>
		/// Defines the <see cref="ImportanceSort"/> sort order.
		/// </summary>
		public static readonly SortField ImportanceSort = new SortField("importance", SortField.SortOrder.Ascending);
		/// <summary>
		/// Defines the <see cref="HasAttachmentsSort"/> sort order.
		/// </summary>
		public static readonly SortField HasAttachmentsSort = new SortField("(flags & 131072)", SortField.SortOrder.Ascending);
		/// <summary>
		/// Defines the <see cref="FlaggedSort"/> sort order.
		/// </summary>
		public static readonly SortField FlaggedSort = new SortField("(flags & 4)", SortField.SortOrder.Ascending);
		/// <summary>
		/// Defines the <see cref="SizeSort"/> sort order.
		/// </summary>
		public static readonly SortField SizeSort = new SortField("size", SortField.SortOrder.Ascending);
		/// <summary>
		/// Defines the <see cref="OriginationDateSort"/> sort order.
		/// </summary>
		public static readonly SortField OriginationDateSort = new SortField("date", SortField.SortOrder.Ascending);
		/// <summary>
		/// Defines the <see cref="ReceivedDateSort"/> sort order.
		/// </summary>
		public static readonly SortField ReceivedDateSort = new SortField("receivedDate", SortField.SortOrder.Ascending);

		/// <summary>
		/// Created on the first read of Items and reused after that.
		/// </summary>
		private MailItemCollection items;

		/// <summary>
		/// constructor used by the <see cref="RootFolder"/> class.
		/// </summary>
		/// <param name="folder">The <see cref="IFolder"/> data object.</param>
		internal MailFolder( IFolder folder )
			: base( folder )
		{
		}

		/// <summary>
		///documentation inherited from IFolderBase 
		/// </summary>
		public MailFolder( string name, QueryDefinition query )
			: this( name, '/', query )
		{
		}

		/// <summary>
		///documentation inherited from IFolderBase 
		/// </summary>
		public MailFolder( string name, char delimiter, QueryDefinition query )
			: base( new Storage.Data.Folder( 0, name, delimiter, null, RepositoryFactory.MailRepository, query, FolderFlags.None ) )
		{
		}

		/// <summary>
		/// Returns the name of the folder.
		/// </summary>
		/// <remarks>
		/// <note type="inheritinfo">
		/// Changing the value of <see cref="Name"/> in a derived class will change the behaviour of the object.
		/// <para></para>
		/// Changing the <see cref="Name"/> of an instance of a <see cref="MailFolder"/> (or derived) class that is
		/// in the <see cref="Account.Folders"/> on the other hand, will rename the folder and its children.
		/// </note>
		/// </remarks>
		override public String Name
		{
			get { return base.Name; }
			set
			{
				// Special folders are recognised by path, so renaming one would break that link to
				// the account. Folders with no account are always Undefined and pass this check.
				if( this.Type != MailFolderType.Undefined )
				{
					throw new MailExceptions.OperationException( MailClient.Resources.Storage.Application.Mail.CannotRenameSpecialFolders );
				}
				base.Name = value;
			}
		}

		/// <summary>
		/// Returns the <see cref="MailItemCollection"/> with all the children of this <see cref="ItemFolder"/>
		/// </summary>
		override public MailItemCollection Items
		{
			// The same collection is returned on every read after the first.
			get { return items ?? (items = new MailItemCollection( this )); }
		}

		/// <summary>
		/// Creates a new folder tha contains all the items that match the specified <see cref="QueryDefinition"/>. 
		/// </summary>
		/// <param name="query">The <see cref="QueryDefinition"/> to apply to the folder.</param>
		/// <returns>The newly created <see cref="ItemFolder"/>.</returns>
		override public MailFolder CreateFilteredFolder( QueryDefinition query )
		{
			uint columnConfigId;

			if( this.dataObject.Oid != 0 )
			{
				columnConfigId = this.ColumnConfigId;
			}
			// The filtered folder reuses this folder's data object together with the new query.
			return new MailFolder( new Storage.Data.Folder( this.dataObject, query ) );
		}

		/// <summary>
		/// Factory method that creates a <see cref="MailItem"/> object that represents the data stored in the 
		/// object that is passed in.
		/// </summary>
		/// <param name="storageItem">A <see cref="IMailRepositoryItem"/> object.</param>
		/// <returns>A newly allocated <see cref="MailItem"/> object.</returns>
		override protected internal MailItem CreateItemObject( IMailRepositoryItem storageItem )
		{
			// The owner is looked up by the stored FolderId rather than taken as this folder, so
			// items read through a filtered folder get the folder they really live in. The cast
			// yields null if that folder is not a MailFolder.
			return new MailItem( Folder.GetFolderObjectByOid( storageItem.FolderId ) as MailFolder, storageItem );
		}

		/// <summary>
		/// Factory method that returns a <see cref="IMailRepositoryItem"/> object that represents the data of the <see cref="MailItem"/>
		/// specified.
		/// </summary>
		/// <param name="item">The <see cref="MailItem"/> whose data is to be wrapped in the <see cref="IMailRepositoryItem"/>.</param>
		/// <returns></returns>
		override protected internal IMailRepositoryItem CreateStorageObject( MailItem item )
		{
			// FolderId is set before the hook so the synchronizer sees the destination folder. The
			// item's data object is changed even when the hook returns a different object.
			item.dataObject.FolderId = this.dataObject.Oid;

			IMailItemSynchronizer synchronizer = this.ItemSynchronizer as IMailItemSynchronizer;

			if( synchronizer != null )
			{
				// A mail synchronizer decides which storage object is used. Without one, the
				// item's own data object is stored.
				return synchronizer.CreateStorageObjectHook( this, item.dataObject );
			}
			return item.dataObject;
		}

		/// <summary>
		/// Returns the key value for the specified <see cref="MailItem"/> and <see cref="SortField"/>.
		/// </summary>
		/// <param name="item">The <see cref="MailItem"/> whose keyvalue is requested.</param>
		/// <param name="field">The <see cref="SortField"/> whose value must be returned.</param>
		/// <returns>The <see cref="object"/> that represents the value.</returns>
		/// <exception cref="NotImplementedException">Thrown when the <paramref name="field"/> does not correspond to any known 'value'.</exception>
		override protected internal object GetKeyFromObject( MailItem item, SortField field )
		{
			// With no sort field, items are keyed by Oid.
			if( field == null )
			{
				return item.dataObject.Oid;
			}
			else if( field.Field.Equals( FromSort.Field ) )
			{
				// Keys are matched on the Field text only, so ascending and descending variants of
				// a sort share a branch. Each key must order items the same way as the database
				// expression in the matching SortField, or in-memory and queried orders will
				// differ.
				return item.Envelope.From.ToEncodedString();
			}
			else if( field.Field.Equals( ToSort.Field ) )
			{
				return item.Envelope.To.ToEncodedString();
			}
			else if( field.Field.Equals( SubjectSort.Field ) )
			{
				// Lowercased to match the "(lower(subject))" expression used by SubjectSort.
				return item.Envelope.Subject.ToLowerInvariant();
			}
			else if( field.Field.Equals( AccountSort.Field ) )
			{
				return item.Account.Configuration.ConfigurationUID;
			}
			else if( field.Field.Equals( ImportanceSort.Field ) )
			{
				// Numeric keys are widened to long so they compare as the same type as the
				// database values.
				return (long)item.Envelope.Importance;
			}
			else if( field.Field.Equals( HasAttachmentsSort.Field ) )
			{
				// Only the masked flag bit is kept, mirroring the "(flags & ...)" expressions
				// above.
				return (long)( item.Flags & MessageFlags.HasAttachments );
			}
			else if( field.Field.Equals( FlaggedSort.Field ) )
			{
				return (long)( item.Flags & MessageFlags.Flagged );
			}
			else if( field.Field.Equals( SizeSort.Field ) )
			{
				return item.Size;
			}
			else if( field.Field.Equals( OriginationDateSort.Field ) )
			{
				return item.Envelope.OriginationDate;
			}
			else if( field.Field.Equals( ReceivedDateSort.Field ) )
			{
				return item.ReceivedDate;
			}
			// Any SortField without a branch here throws, so a new sort definition needs its own
			// branch.
			throw new NotImplementedException();
		}

		/// <summary>
		/// Returns the type of folder this <see cref="MailFolder"/> is, as specified in the <see cref="Account"/> it is in.
		/// </summary>
		/// <remarks>
		/// On return <see cref="MailFolderType.Undefined"/> indicates that this is not one of the 'mandatory' folder types
		/// <see cref="MailFolderType.Inbox"/>, <see cref="MailFolderType.Outbox"/>, <see cref="MailFolderType.Sent"/>, <see cref="MailFolderType.Spam"/>, <see cref="MailFolderType.Deleted"/>, <see cref="MailFolderType.Draft"/>.
		/// </remarks>
		public MailFolderType Type
		{
			// Recomputed from the current path on every read, not cached. The checks run in a
			// fixed order, so if an account gives two roles the same path, the earlier role wins.
			// For example, an Inbox path that equals the Trash path reports Inbox.
			get
			{
				RootFolder account = this.AccountFolder;
				string path = this.Path;

				if( account == null )
				{
					return MailFolderType.Undefined;
				}

				// Case is ignored, so "INBOX" matches a configured "Inbox".
				if( path.Equals( account.InboxFolderPath, StringComparison.OrdinalIgnoreCase ) )
				{
					return MailFolderType.Inbox;
				}
				if( path.Equals( account.OutboxFolderPath, StringComparison.OrdinalIgnoreCase ) )
				{
					return MailFolderType.Outbox;
				}
				if( path.Equals( account.SentFolderPath, StringComparison.OrdinalIgnoreCase ) )
				{
					return MailFolderType.Sent;
				}
				if( path.Equals( account.SpamFolderPath, StringComparison.OrdinalIgnoreCase ) )
				{
					return MailFolderType.Spam;
				}
				if( path.Equals( account.TrashFolderPath, StringComparison.OrdinalIgnoreCase ) )
				{
					return MailFolderType.Deleted;
				}
				if( path.Equals( account.DraftFolderPath, StringComparison.OrdinalIgnoreCase ) )
				{
					return MailFolderType.Draft;
				}
				return MailFolderType.Undefined;
			}
		}

		/// <summary>
		/// Moves this <see cref="MailFolder"/> to the <see cref="destinationFolder"/>.
		/// </summary>
		/// <param name="destinationFolder">The <see cref="Folder"/> under which this <see cref="Folder"/> must be moved.</param>
		/// <remarks>
		/// <note type="inheritinfo">Derived classes should seal this method to ban moving.</note>
		/// </remarks>
		/// <exception cref="MailExceptions.OperationException">Thrown if this folder is one of the special folders.</exception>
		public override void Move( Folder destinationFolder )
		{
			if( this.Type != MailFolderType.Undefined )
			{
				throw new MailExceptions.OperationException( MailClient.Resources.Storage.Application.Mail.CannotMoveSpecialFolder );
			}
			base.Move( destinationFolder );
		}

		/// <summary>
		/// Deletes the physical representation of the <see cref="Folder"/>
		/// </summary>
		/// <remarks>
		/// <note type="inheritinfo">Derived classes should seal this method to ban deletion.</note>
		/// </remarks>
		/// <exception cref="MailExceptions.OperationException">Thrown if this folder is one of the special folders.</exception>
		public override void Delete()
		{
			if( this.Type != MailFolderType.Undefined )
			{
				throw new MailExceptions.OperationException( MailClient.Resources.Storage.Application.Mail.CannotDeleteSpecialFolders );
			}
			base.Delete();
		}

		/// <summary>
		/// Returns the name of the folder as it is supposed to be displayed on form level.
		/// </summary>
		/// <remarks>
		/// The <see cref="DisplayName"/> property returns the <see cref="Folder.Name"/> except for the <i>special</i> folders which
		/// are 'Inbox', 'Outbox', 'Sent', 'Deleted', 'Draft' and 'Spam'. These folders are 'localized' through the language resource files.
		/// </remarks>
		override public String DisplayName
		{
			get
			{
				// Deleted shows the Trash name. Undefined and any unlisted type show the plain
				// Name.
				switch( Type )
				{
					case MailFolderType.Inbox:
						return MailClient.Resources.Storage.Application.Mail.InboxName;
					case MailFolderType.Outbox:
						return MailClient.Resources.Storage.Application.Mail.OutboxName;
					case MailFolderType.Sent:
						return MailClient.Resources.Storage.Application.Mail.SentName;
					case MailFolderType.Deleted:
						return MailClient.Resources.Storage.Application.Mail.TrashName;
					case MailFolderType.Draft:
						return MailClient.Resources.Storage.Application.Mail.DraftsName;
					case MailFolderType.Spam:
						return MailClient.Resources.Storage.Application.Mail.SpamName;

					default:
						return Name;
				}
			}

		}

		/// <summary>
		/// Moves this <see cref="MailFolder"/> to the DeletedItems folder.
		/// </summary>
		/// <remarks>
		/// <para>
		/// If this folder already lies within the DeletedItems folder, it is deleted instead.
		/// </para>
		/// </remarks>
		public void MoveToTrash()
		{
			// The search starts at the parent, not this folder. Calling this on Trash itself
			// therefore tries to move it, and Move throws because Trash is special.
			MailFolder parent = this.ParentFolder as MailFolder;

			while( parent != null && parent.Type != MailFolderType.Deleted )
			{
				// The walk stops at the first parent that is not a MailFolder, which counts as not
				// being inside Trash.
				parent = parent.ParentFolder as MailFolder;
			}

			if( parent != null )
			{
				// A folder that is already somewhere under Trash is deleted permanently instead of
				// being moved again.
				this.Delete();
			}
			else
			{
				this.Move( this.AccountFolder.TrashFolder );
			}
		}
	}
}
