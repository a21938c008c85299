/*
 * Repository record for one instant-messaging contact entry, holding display name, IM type,
 * identifiers, bound account ID, online status, purpose, description and avatar image with its
 * hash. Its constructors build it from values, from another ContactIM or from an IContactIM.
 * Avatar and AvatarHash are virtual so a subclass can change how the image is stored and loaded.
 */
using System;
using System.Drawing;

namespace MailClient.Storage.Data
{
    public class ContactIM : RepositoryItem
    {
        protected string displayName;
        protected MailClient.Contact.IMType iMType;
        protected string uin;
        protected string uri;
        protected string specificUin;
        protected string boundAccountId;
        protected MailClient.IM.OnlineStatus status;
        protected string purpose;
        protected string description;
        protected Image avatar;

        protected string avatarHash;

        /// <summary>
        /// Copies every value from another ContactIM under a new oid. The avatar is cloned, so the
        /// two objects do not share one Image.
        /// </summary>
        public ContactIM(ulong oid, ContactIM item)
            : this(oid, item.DisplayName, item.IMType, item.Uin, item.Uri, item.SpecificUin, item.BoundAccountId, item.Status, item.Purpose, item.Description, item.Avatar != null ? (Image)item.Avatar.Clone() : null, item.AvatarHash)
        {
        }

        /// <summary>
        /// Builds from an IContactIM. A missing BoundAccount is stored as an empty string;
        /// otherwise the bound account configuration's UID is stored.
        /// </summary>
        public ContactIM(ulong oid, MailClient.Contact.IContactIM item)
            : this(oid, item.DisplayName, item.IMType, item.Uin, item.Uri, item.SpecificUin, item.BoundAccount != null ? item.BoundAccount.Configuration.ConfigurationUID : "", item.Status, item.Purpose, item.Description, item.Avatar != null ? (Image)item.Avatar.Clone() : null, item.AvatarHash)
        {
        }

        public ContactIM(ulong oid, string displayName, MailClient.Contact.IMType iMType, string uin, string uri, string specificUin, string boundAccountId, MailClient.IM.OnlineStatus status, string purpose, string description, Image avatar, string avatarHash)
            : base(oid)
        {
            this.displayName = displayName;
            this.iMType = iMType;
            this.uin = uin;
            this.uri = uri;
            this.specificUin = specificUin;
            this.boundAccountId = boundAccountId;
            this.status = status;
            this.purpose = purpose;
            this.description = description;
            this.avatar = avatar;

            this.avatarHash = avatarHash;
        }

        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }

        public MailClient.Contact.IMType IMType
        {
            get { return iMType; }
            set { iMType = value; }
        }

        public string Uin
        {
            get { return uin; }
            set { uin = value; }
        }

        public string Uri
        {
            get { return uri; }
            set { uri = value; }
        }

        public string SpecificUin
        {
            get { return specificUin; }
            set { specificUin = value; }
        }

        public string BoundAccountId
        {
            get { return boundAccountId; }
            set { boundAccountId = value; }
        }

        public MailClient.IM.OnlineStatus Status
        {
            get { return status; }
            set { status = value; }
        }

        public string Purpose
        {
            get { return purpose; }
            set { purpose = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        /// <summary>
        /// Virtual so a subclass can load and save the image elsewhere. The base only keeps it in
        /// the field.
        /// </summary>
        public virtual Image Avatar
        {
            get { return avatar; }
            set { avatar = value; }
        }

        public virtual string AvatarHash
        {
            get { return avatarHash; }
            set { avatarHash = value; }
        }

        /// <summary>
        /// Gives oid 0 and reads every value through the properties, so an overridden Avatar getter
        /// runs. The resulting Image reference is passed on without cloning.
        /// </summary>
        public override IRepositoryItem Copy()
        {
            return new ContactIM(0, DisplayName, IMType, Uin, Uri, SpecificUin, BoundAccountId, Status, Purpose, Description, Avatar, AvatarHash);
        }
    }
}
