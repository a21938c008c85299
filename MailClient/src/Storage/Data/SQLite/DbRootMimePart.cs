/*
 * Stands in for a stored message's root MIME part and fetches the real DbMimePart from
 * DbMailRepository by its oid only when a member is read. Each IMimePart member calls Load and
 * forwards to whatever it returns. The loaded tree is held only through a weak reference, so it
 * can be collected once no caller holds it and is fetched again on the next access. When there is
 * no repository or the lookup returns null, members forward to MimePart.Empty instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MailClient.Mail;

namespace MailClient.Storage.Data.SQLite
{
	/// <summary>
	/// Root MIME part with lazy loading.
	/// </summary>	
	class DbRootMimePart : IStoredMimePart, IMimePart
	{
		internal DbMailRepository store;
		private ulong oid;
		/// <summary>
		/// Held weakly so the loaded part tree does not stay alive just because this root exists;
		/// Load refills Target after a collection.
		/// </summary>
		private WeakReference structure;

		public DbRootMimePart ( DbMailRepository store, ulong oid )
		{
			this.store = store;
			this.oid = oid;
			// Starts with no target, so the first access goes to the repository.
			structure = new WeakReference ( null );
		}

		public DbRootMimePart ( DbMailRepository store, ulong oid, DbMimePart structure )
		{
			this.store = store;
			this.oid = oid;
			// Seeds the cache with a part the caller already has, so the first access skips the
			// repository; the part is still only weakly held.
			this.structure = new WeakReference ( structure );
		}

		private IMimePart Load ()
		{
			// Target is read once into a local so the part cannot be collected between the null
			// check and the return.
			DbMimePart structure = this.structure.Target as DbMimePart;			
			if ( store == null )
			{
                return MimePart.Empty;
			} else if ( structure != null )
			{
				return structure;				
			} else
			{
				// Either the part was never loaded or it was collected, so fetch it by oid and
				// store it back in the weak reference.
				structure = store.LoadMimePart (oid);
				if ( structure == null )
				{
                    // A failed lookup is not cached, so every later access asks the repository
                    // again.
                    return MimePart.Empty;
				} else
				{
					this.structure.Target = structure;
					return structure;
				}
			}
		}

		public MailHeaderDictionary Headers
		{
			get
			{
				IMimePart target = Load ();
				return target.Headers;
			}			
		}

		public Stream HeaderStream
		{
			get
			{
				IMimePart target = Load ();
				return target.HeaderStream;
			}			
		}

		public Stream ContentStream
		{
			get
			{
				IMimePart target = Load ();
				return target.ContentStream;
			}
		}

		public Stream EncodedStream
		{
			get
			{
				IMimePart target = Load ();
				return target.EncodedStream;
			}
		}

		public IList<IMimePart> Subparts
		{
			get
			{
				IMimePart target = Load ();
				return target.Subparts;
			}
		}

		public ContentType ContentType
		{
			get
			{
				IMimePart target =Load ();
				return target.ContentType;
			}
		}
	
		public string ContentId
		{
			get
			{
				IMimePart target = Load ();
				return target.ContentId;
			}
		}
	
		public string ContentDescription
		{
			get
			{
				IMimePart target = Load ();
				return target.ContentDescription;
			}
		}
	
		public ContentTransferEncoding ContentTransferEncoding
		{
			get
			{
				IMimePart target = Load ();
				return target.ContentTransferEncoding;
			}
		}
	
		public string ContentMD5
		{
			get
			{
				IMimePart target = Load ();
				return target.ContentMD5;
			}
		}
	
		public ContentDisposition ContentDisposition
		{
			get
			{
				IMimePart target = Load ();
				return target.ContentDisposition;
			}
		}

		public IList<string> ContentLanguage
		{
			get
			{
				IMimePart target = Load ();
				return target.ContentLanguage;
			}
		}

		public string ContentLocation
		{
			get
			{
				IMimePart target = Load ();
				return target.ContentLocation;
			}
		}
	
		public long ContentLength
		{
			get
			{
				IMimePart target = Load ();
				return target.ContentLength;
			}
		}

		public object SynchronizationKey
		{
			get
			{
				// Only a DbMimePart carries a key; otherwise the getter returns null and the
				// setter below does nothing.
				DbMimePart part = Load () as DbMimePart;
				if ( part != null )
				{
					return part.SynchronizationKey;
				} else
				{
					return null;
				}
			}
			set
			{
				DbMimePart part = Load () as DbMimePart;
				if ( part != null )
				{
					part.SynchronizationKey = value;
				}
			}
		}
	
		public bool IsHeaderDownloaded
		{
			get
			{
				DbMimePart part = Load () as DbMimePart;
				return part != null && part.IsHeaderDownloaded; 
			}
		}
	

		public bool IsContentDownloaded
		{
			get 
			{
				DbMimePart part = Load () as DbMimePart;
				return part != null && part.IsContentDownloaded;
			}
		}
	
		public DbMimePart FindPart ( string name )
		{
			// Like the download flags above, this returns null or false instead of failing when
			// Load yields something other than a DbMimePart.
			DbMimePart part = Load () as DbMimePart;
			if ( part != null )
			{
				return part.FindPart ( name );
			} else
			{
				return null;
			}
		}
	
		public override bool Equals ( object obj )
		{
			// Equality compares loaded parts: another root is first unwrapped to its part, so two
			// roots over equal parts are equal.
			DbRootMimePart other = obj as DbRootMimePart;
			if ( other != null )
			{
				obj = other.Load ();
			}
			return Load ().Equals ( obj );
		}

		public override int GetHashCode ()
		{
			// The hash code and the text both come from the loaded part, which keeps them
			// consistent with Equals; each call may reach the repository if the part was
			// collected.
			return Load ().GetHashCode ();
		}

		public override string ToString ()
		{
			return Load ().ToString ();
		}
	}
}
