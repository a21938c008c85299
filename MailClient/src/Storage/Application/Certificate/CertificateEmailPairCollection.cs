/*
 * Gives a live ICollection view over the email pairs stored in a CertificateItem's data object. It
 * keeps no list of its own. Enumeration wraps each stored pair afresh, and every add or remove
 * goes through the parent item's AddEmailPairs or RemoveEmailPairs. On top of the collection
 * contract it merges pair sets by update time, removes pairs by address, and sets or reads a
 * priority per address. Several operations lock the parent's DataObject, so they are serialized
 * with other code that locks the same object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MailClient.Storage.Data;
using MailClient.Security;

namespace MailClient.Storage.Application.Certificate
{
	public class CertificateEmailPairCollection : ICollection<ICertificateEmailPair>
	{
		//+++ Constructor
		public CertificateEmailPairCollection( CertificateItem parentItem )
		{
			this.parentItem = parentItem;
		}
		//--- Constructor
		//+++ Functions
		public void MergeEmailPairs( IEnumerable<ICertificateEmailPair> emailPairs )
		{
			Boolean foundIt;
			// Each incoming pair is matched against existing pairs that differ from it only by
			// update time. A match only moves Updated forward: an incoming newer time replaces the
			// stored one, and an older one is ignored. An unmatched pair is added. Add locks
			// DataObject again, which works because Monitor locks are re-entrant on the same
			// thread.
			lock( parentItem.DataObject )
			{
				foreach ( ICertificateEmailPair cep in emailPairs )
				{
					foundIt = false;
					foreach ( ICertificateEmailPair cepOld in this )
					{
						// check if existing email pair is equal besides update time
						if ( cepOld.DiffersOnlyByUpdate( cep ) )
						{
							// check updated value
							if ( cepOld.Updated < cep.Updated )
							{
								cepOld.Updated = cep.Updated;
							}
							foundIt = true;
							break;
						}
					}
					if ( !foundIt )
					{
						// the pair was not found, add it
						this.Add( cep );
					}
				}
			}
		}
		public void RemoveEmail( String email )
		{
			// Matches are collected first and removed afterwards, so the underlying pairs are not
			// changed while this collection is being enumerated. The address match here is exact
			// and case-sensitive, unlike in the priority methods.
			List<CertificateEmailPair> itemsToRemove = new List<CertificateEmailPair>();
			foreach ( CertificateEmailPair cep in this )
			{
				if ( cep.Email == email )
				{
					itemsToRemove.Add( cep );
				}
			}
			foreach ( CertificateEmailPair cep in itemsToRemove )
			{
				this.Remove( cep );
			}
		}
		public void SetEmailPriority( String email,
			CertificateEmailPairPriorities priority )
		{
			Boolean foundIt = false;
			foreach ( CertificateEmailPair cep in this )
			{
				// If a pair for the address, compared without case, already has at least the
				// requested priority, nothing happens. Otherwise a new pair stamped with the
				// current time is added, and lower-priority pairs for the address stay in place.
				if ( cep.Priority >= priority
					&& cep.Email.Equals( email, StringComparison.InvariantCultureIgnoreCase ) )
				{
					foundIt = true;
					break;
				}
			}
			if ( !foundIt )
			{
				this.Add( new CertificateEmailPair( email, DateTime.Now, priority,
					this.parentItem ) );
			}
		}
		public CertificateEmailPairPriorities GetEmailPriority( String email )
		{
			// Returns the highest priority among the pairs for the address, or None if there are
			// none. For example, two pairs at different levels give the higher one.
			CertificateEmailPairPriorities priority = CertificateEmailPairPriorities.None;
			foreach ( ICertificateEmailPair cep in this )
			{
				if ( cep.Priority > priority
					&& cep.Email.Equals( email, StringComparison.InvariantCultureIgnoreCase ) )
				{
					priority = cep.Priority;
				}
			}
			return priority;
		}
		//--- Functions
		#region ICollection<ICertificateEmailPair> Members
		public virtual void Add( ICertificateEmailPair item )
		{
			lock( parentItem.DataObject )
			{
				// The item is copied into a new CertificateEmailPair with no parent before it is
				// handed to the parent item.
				this.parentItem.AddEmailPairs( new CertificateEmailPair[] { new CertificateEmailPair( item, null ) } );
			}
		}
		public virtual void Clear()
		{
			lock( parentItem.DataObject )
			{
				// The pairs are copied into a list first, so the removal does not run against the
				// enumerator that reads them.
				this.parentItem
					.RemoveEmailPairs( new List<ICertificateEmailPair>( this ) );
			}
		}
		public bool Contains( ICertificateEmailPair item )
		{
			lock( parentItem.DataObject )
			{
				foreach ( ICertificateEmailPair pair in this )
				{
					if ( pair.Equals( item ) )
					{
						return true;
					}
				}
				return false;
			}
		}
		public void CopyTo( ICertificateEmailPair[] array, int arrayIndex )
		{
			foreach ( ICertificateEmailPair item in this )
			{
				array[arrayIndex++] = item;
			}
		}
		public int Count
		{
			// Reads the stored list's count directly, without taking the lock.
			get { return this.parentItem.DataObject.EmailPairs.Count; }
		}
		public bool IsReadOnly
		{
			get { return false; }
		}
		public virtual bool Remove( ICertificateEmailPair item )
		{
			return this.parentItem
				.RemoveEmailPairs( new ICertificateEmailPair[] { item } );
		}
		#endregion
		#region IEnumerable<ICertificateEmailPair> Members

		public IEnumerator<ICertificateEmailPair> GetEnumerator()
		{
			foreach ( MailClient.Storage.Data.CertificateEmailPair pair in this.parentItem.DataObject.EmailPairs )
			{
				// Each step wraps the stored data pair in a new CertificateEmailPair bound to the
				// parent, so two enumerations yield different wrapper objects for the same data.
				yield return new CertificateEmailPair( pair, this.parentItem );
			}
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		#endregion

		//+++ Fields
		public CertificateItem parentItem;
		//--- Fields
	}
}
