/*
 * Presents a stored privacy-list repository item as an IM privacy list. The name, flags, account
 * and items are read from that item, and each item is wrapped in a PrivacyItem that refers back to
 * this list. Changes raise PrivacyListModified at once, except between BeginUpdate and EndUpdate.
 * There, changes are only recorded, and a single event fires when the outermost EndUpdate runs.
 * Equality and hashing use the stored item's Oid text.
 */
using System;
using System.Collections.Generic;

using MailClient.Storage.Data;

namespace MailClient.Storage.Application.PrivacyList
{
	using IM = MailClient.IM;

	/// <summary>
	/// Represents privacy list.
	/// </summary>
	public class PrivacyList: IM.IPrivacyList
	{
		/// <summary>
		/// Nesting depth of BeginUpdate calls; while it is above zero, modification events are held
		/// back.
		/// </summary>
		private int beginUpdateCounter;
		/// <summary>
		/// Set when a change happened while events were held, so EndUpdate knows to raise one
		/// event.
		/// </summary>
		private bool anythingUpdated;

		/// <summary>
		/// Occurs when privacy list is modified/changed.
		/// </summary>
		public event EventHandler<EventArgs> PrivacyListModified;

		/// <summary>
		/// Name of the privacy list.
		/// </summary>
		public string Name
		{
			get { return privacyListRepositoryItem.Name; }
		}

		public IM.PrivacyListFlags Flags
		{
			get { return privacyListRepositoryItem.Flags; }
			set 
			{
			}
		}

        public MailClient.Accounts.IIMAccount Account
        {
            // The stored account ID is text parsed with int.Parse. The account found is cast to
            // IIMAccount, which throws if it is another kind.
            get { return (MailClient.Accounts.IIMAccount)MailClient.Accounts.AccountManager.Instance.LocalAccounts.GetAccountById(int.Parse(privacyListRepositoryItem.AccountId)); }
        }

        /// <summary>
        /// Items of privacy list.
        /// </summary>
        public IEnumerable<IM.IPrivacyItem> Items
        {
            // Lazily wraps each stored item; every enumeration creates new PrivacyItem instances.
            get
            {
                foreach (PrivacyItemRepositoryItem item in this.privacyListRepositoryItem.Items)
                {
                    yield return new MailClient.Storage.Application.PrivacyList.PrivacyItem(item, this);
                }
            }
        }

        /// <summary>
        /// Search privacy item by entity.
        /// </summary>
        public IM.IPrivacyItem FindPrivacyItem(string resourceIdentifier)
        {
            // Linear search returning the first item whose identifier matches exactly, or null.
            foreach (IM.IPrivacyItem item in Items)
            {
                if (item.ResourceIdentifier == resourceIdentifier)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Search privacy item by entity.
        /// </summary>
        public IM.IPrivacyItem FindPrivacyItem(string resourceIdentifier, bool createWhenMissing)
        {
            IM.IPrivacyItem privacyItem = FindPrivacyItem(resourceIdentifier);
            if (privacyItem == null)
            {
                // The new item takes the list's default actions and is not stored here; the caller
                // must add it, for example through AddPrivacyItem.
                if (createWhenMissing)
                {
                    bool allowPresenceIn = ((this.Flags & MailClient.IM.PrivacyListFlags.AllowPresenceInAsDefaultAction) != 0) ? true : false;
                    bool allowPresenceOut = ((this.Flags & MailClient.IM.PrivacyListFlags.AllowPresenceOutAsDefaultAction) != 0) ? true : false;
                    bool allowMessages = ((this.Flags & MailClient.IM.PrivacyListFlags.AllowMessagesAsDefaultAction) != 0) ? true : false;
                    // Each list-level default maps to the item flag with the same meaning, so a
                    // list allowing only messages by default gives an item with AllowMessages
                    // alone.
                    IM.PrivacyItemFlags flags = (allowPresenceIn ? IM.PrivacyItemFlags.AllowPresenceIn : 0) |
                        (allowPresenceOut ? IM.PrivacyItemFlags.AllowPresenceOut : 0) |
                        (allowMessages ? IM.PrivacyItemFlags.AllowMessages : 0);
                    privacyItem = new IM.PrivacyItemComposer(
                        IM.PrivacyItemType.UIN, resourceIdentifier, flags);
                }
            }

            return privacyItem;
        }

        internal PrivacyList(IPrivacyListRepositoryItem privacyListRepositoryItem)
		{
			this.privacyListRepositoryItem = privacyListRepositoryItem;
		}

		/// <summary>
		/// Called by PrivacyItem wrappers when an item changes; inside a batch it only marks the
		/// change.
		/// </summary>
		internal void privacyItemModified(IM.IPrivacyItem item)
		{
			if (beginUpdateCounter > 0)
			{
				anythingUpdated = true;
				return;
			}

			if (PrivacyListModified != null)
				PrivacyListModified(this, EventArgs.Empty);
		}
		
		/// <summary>
		/// Gets OID as text representation.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return privacyListRepositoryItem.Oid.ToString();
		}

		public override bool Equals(object obj)
		{
			// Two wrappers around stored items with the same Oid are equal, which matches
			// GetHashCode.
			if ((obj is PrivacyList) && (((PrivacyList)obj).ToString() == this.ToString()))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Get hash code.
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			return this.ToString().GetHashCode();
		}

        public IM.IPrivacyItem AddPrivacyItem(IM.IPrivacyItem privacyItem)
		{
            // The repository call takes a list, so the single item is wrapped in a one-element
            // list.
            List<IM.IPrivacyItem> list = new List<MailClient.IM.IPrivacyItem>();
            list.Add(privacyItem);

            foreach (PrivacyItemRepositoryItem item in this.privacyListRepositoryItem.AddPrivacyItem(privacyListRepositoryItem, list))
            {
                // Outside a batch the event fires now. Inside one, the change is recorded for
                // EndUpdate.
                if (beginUpdateCounter == 0)
                {
                    if (PrivacyListModified != null)
                    {
                        PrivacyListModified(this, EventArgs.Empty);
                    }

                    anythingUpdated = false;
                }
                else
                {
                    anythingUpdated = true;
                }

                // Only the first item the repository returns is wrapped and returned; null results
                // if it returns none.
                return new PrivacyItem(item, this);
            }

            return null;
		}

        public void SetPrivacyItem(IM.IPrivacyItem privacyItem)
        {
            IM.IPrivacyItem oldprivacyItem = FindPrivacyItem(privacyItem.ResourceIdentifier);
            if (oldprivacyItem != null)
            {
                // An existing item gets only its flags replaced; otherwise the item is added as
                // new.
                oldprivacyItem.Flags = privacyItem.Flags;
            }
            else
            {
                AddPrivacyItem(privacyItem);
            }
        }

        /// <summary>
        /// Default privacy item flags for list. Note that when allow by default for some setting
        /// is set then never item with true is saved/stored and vice versa.
        /// </summary>
        public IM.PrivacyItemFlags DefaultPrivacyItemFlags
        {
            get 
            {
                // Same mapping as in FindPrivacyItem: each list default action becomes the
                // matching item flag.
                bool allowPresenceIn = ((this.Flags & MailClient.IM.PrivacyListFlags.AllowPresenceInAsDefaultAction) != 0) ? true : false;
                bool allowPresenceOut = ((this.Flags & MailClient.IM.PrivacyListFlags.AllowPresenceOutAsDefaultAction) != 0) ? true : false;
                bool allowMessages = ((this.Flags & MailClient.IM.PrivacyListFlags.AllowMessagesAsDefaultAction) != 0) ? true : false;
                IM.PrivacyItemFlags flags = (allowPresenceIn ? IM.PrivacyItemFlags.AllowPresenceIn : 0) |
                        (allowPresenceOut ? IM.PrivacyItemFlags.AllowPresenceOut : 0) |
                        (allowMessages ? IM.PrivacyItemFlags.AllowMessages : 0);
                return flags;
            }
        }
       
        /// <summary>
		/// BeginUpdate/EndUpdate are same like in ListViewItem class, see .NET help for information
		/// </summary>
		public void BeginUpdate()
		{
			beginUpdateCounter++;
		}

		/// <summary>
		/// BeginUpdate/EndUpdate are same like in ListViewItem class, see .NET help for information
		/// </summary>
		public void EndUpdate()
		{
			// Calls must pair with BeginUpdate. Only the call that brings the counter back to zero
			// can raise the held event.
			beginUpdateCounter--;

			if (beginUpdateCounter == 0)
			{
				if (anythingUpdated)
				{
					if (PrivacyListModified != null)
					{
						PrivacyListModified(this, EventArgs.Empty);
					}
				}

				// Cleared so the next batch starts without a stale change.
				anythingUpdated = false;
			}
		}

		/// <summary>
		/// Backing repository item from which the list's data is read and through which items are
		/// added.
		/// </summary>
		internal IPrivacyListRepositoryItem privacyListRepositoryItem;
	}
}
