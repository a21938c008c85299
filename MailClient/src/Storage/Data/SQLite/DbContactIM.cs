/*
 * IM contact entry tied to an owning DbContactRepositoryItem, whose avatar is kept in that item's
 * store rather than only in memory. Setting Avatar saves the image as PNG under the property
 * "avatarIM", keyed by the parent's oid and this entry's Oid, or removes it when set to null.
 * Reading Avatar loads it on first use. Both paths need parentItem to be set.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace MailClient.Storage.Data.SQLite
{
    internal class DbContactIM : ContactIM
    {
        internal DbContactRepositoryItem parentItem;
        public DbContactIM(ulong oid, DbContactRepositoryItem parentItem, ContactIM item)
            : base (oid, item)
        {
            this.parentItem = parentItem;
        }

        public DbContactIM(ulong oid, DbContactRepositoryItem parentItem, MailClient.Contact.IContactIM item)
            : base(oid, item)
        {
            this.parentItem = parentItem;
        }

        public DbContactIM(ulong oid, DbContactRepositoryItem parentItem, string displayName, MailClient.Contact.IMType iMType, string uin, string uri, string specificUin, string boundAccountId, MailClient.IM.OnlineStatus status, string purpose, string description, Image avatar, string avatarHash)
            : base(oid, displayName, iMType, uin, uri, specificUin, boundAccountId, status, purpose, description, avatar, avatarHash)
        {
            this.parentItem = parentItem;
        }

        public override Image Avatar
        {
            // The field is updated first, so the value stays readable even when the parent has no
            // store and nothing is persisted.
            set
            {
                avatar = value;
                if (parentItem.store != null)
                {
                    if (value == null)
                        parentItem.store.RemoveProperty(parentItem.Oid, "avatarIM", Oid.ToString());
                    else
                    {
                        MemoryStream fs = new MemoryStream();
                        value.Save(fs, ImageFormat.Png);
                        parentItem.store.StoreProperty(parentItem.Oid, "avatarIM", Oid.ToString(), fs.GetBuffer());
                    }
                }
            }
            get
            {
                // Loads lazily from the store and caches the result in the field. A stored value
                // is only looked up while the field is null, and it stays null if the store has no
                // data.
                if (avatar == null)
                {
                    if (parentItem.store == null)
                        return null;

                    byte[] data = parentItem.store.LoadProperty(parentItem.Oid, "avatarIM", Oid.ToString());
                    if (data != null)
                    {
                        avatar = Image.FromStream(new MemoryStream(data));
                    }
                }
                return avatar;
            }
        }
    }
}
