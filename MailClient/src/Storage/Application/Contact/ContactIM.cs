using MailClient.Accounts;
using MailClient.Contact;
using MailClient.IM;
using MailClient.Storage.Data;
using System;
using System.Drawing;

namespace MailClient.Storage.Application.Contact
{
    /// <summary>
    /// Wraps one stored IM entry of a contact. Every setter except Avatar pushes its change through
    /// the parent item's update bracket.
    /// </summary>
    public class ContactIM : IContactIM
    {
        internal ContactItem parentItem;
        internal Data.ContactIM dataObject;

        /// <summary>
        /// Constructor that composes an instance of the related entry to a contact item
        /// </summary>
        /// <param name="storageItem">The stored IM entry</param>
        /// <param name="parentItem">contact item that holds the IM</param>
        public ContactIM(Data.ContactIM storageItem, ContactItem parentItem)
        {
            dataObject = storageItem;
            this.parentItem = parentItem;

            // The status is fetched at load time only. Setting it here also goes through the
            // update bracket, so this constructor must not get a null parent.
            this.Status = IMManager.Instance.GetItemStatus(this).Status;
        }

        /// <summary>
        /// Creates a new instance of an object composed by the passed in parameter
        /// </summary>
        /// <param name="IM">The object that is to be the basis for the composition</param>
        /// <param name="parentItem">contact item that holds the IM</param>
        public ContactIM(IContactIM IM, ContactItem parentItem)
        {
            this.parentItem = parentItem;
            // Id 0 marks an entry that has not been stored yet. No status lookup is done for it.
            dataObject = new Data.ContactIM( 0, IM );
        }

        /// <summary>
        /// Read/write the name of the contact that is to be used to display structure in various modules
        /// </summary>
        public String DisplayName
        {
            get { return dataObject.DisplayName; }
            set
            {
                if (DisplayName != value)
                {
                    // BeginUpdate and EndUpdate group the change with UpdateField. No try/finally
                    // is used, so an exception in between leaves the bracket open.
                    parentItem.BeginUpdate();

                    dataObject.DisplayName = value;

                    // The string names the stored field and must match what the parent item
                    // expects. These names differ from the property names in case.
                    parentItem.UpdateField(this, "displayName");

                    parentItem.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Read/write type of the client
        /// </summary>
        public IMType IMType
        {
            get { return dataObject.IMType; }
            set
            {
                if (IMType != value)
                {
                    parentItem.BeginUpdate();

                    dataObject.IMType = value;

                    parentItem.UpdateField(this, "imType");

                    parentItem.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Read/write the client ID
        /// </summary>
        public String Uin
        {
            get { return dataObject.Uin; }
            set
            {
                if (Uin != value)
                {
                    parentItem.BeginUpdate();

                    dataObject.Uin = value;
                    parentItem.UpdateField(this, "uin");

                    parentItem.EndUpdate();
                }
            }
        }

        /// <summary>
        /// General URI for IM
        /// </summary>
        public String Uri
        {
            get { return dataObject.Uri; }
            set
            {
                if (Uri != value)
                {
                    parentItem.BeginUpdate();

                    dataObject.Uri = value;
                    parentItem.UpdateField(this, "uri");

                    parentItem.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Read/write specific Jabber ID
        /// </summary>
        public String SpecificUin
        {
            get { return dataObject.SpecificUin; }
            set
            {
                if (SpecificUin != value)
                {
                    parentItem.BeginUpdate();

                    dataObject.SpecificUin = value;
                    parentItem.UpdateField(this, "specificUin");

                    parentItem.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Read/write the account binded to current IM
        /// </summary>
        public IIMAccount BoundAccount
        {
            get
            {
                int ba;

                // The account id is stored as text. Anything that does not parse as an int, or an
                // account that is not IIMAccount, reads as null.
                if (int.TryParse(dataObject.BoundAccountId, out ba))
                    return AccountManager.Instance.LocalAccounts.GetAccountById( ba ) as IIMAccount;

                return null;
            }

            set
            {
                if (!ReferenceEquals(BoundAccount, value))
                {
                    parentItem.BeginUpdate();

                    // A null value passes the ReferenceEquals test whenever an account is bound,
                    // and then clears the stored id.
                    dataObject.BoundAccountId = value == null ? null : value.Configuration.ConfigurationUID;
                    parentItem.UpdateField(this, "boundAccount");

                    parentItem.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Read/write the status of the IM
        /// </summary>
        public OnlineStatus Status
        {
            get { return dataObject.Status; }
            set
            {
                if (Status != value)
                {
                    parentItem.BeginUpdate();

                    dataObject.Status = value;
                    parentItem.UpdateField(this, "status");

                    parentItem.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Read/write the description of the client
        /// </summary>
        public String Description
        {
            get { return dataObject.Description; }
            set
            {
                if (Description != value)
                {
                    parentItem.BeginUpdate();

                    dataObject.Description = value;
                    parentItem.UpdateField(this, "description");

                    parentItem.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Read/write the purpose
        /// </summary>
        public String Purpose
        {
            get { return dataObject.Purpose; }
            set
            {
                if (Purpose != value)
                {
                    parentItem.BeginUpdate();

                    dataObject.Purpose = value;
                    parentItem.UpdateField(this, "purpose");

                    parentItem.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Retrieves or sets an avatar
        /// </summary>
        public Image Avatar
        {
            get { return dataObject.Avatar; }
            set
            {
                // Only the data object changes. The parent item is not notified, so the avatar is
                // not marked as a changed field.
                if (! ReferenceEquals(Avatar, value))
                {
                    dataObject.Avatar = value;
                }
            }
        }

        /// <summary>
        /// Retrieves an avatar hash
        /// </summary>
        public String AvatarHash
        {
            get { return dataObject.AvatarHash; }
            set
            {
                if (AvatarHash != value)
                {
                    parentItem.BeginUpdate();

                    dataObject.AvatarHash = value;
                    parentItem.UpdateField(this, "avatarHash");

                    parentItem.EndUpdate();
                }
            }
        }
    }
}
