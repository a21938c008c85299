/*
 * Wraps a stored attendee record so application code can read and change it through IAttendee.
 * Getters read straight from the data object. Each setter compares the new value with the current
 * one and, only when they differ, writes it between the parent item's BeginUpdate and EndUpdate
 * calls and names the changed column through UpdateField. The parent schedule item must therefore
 * be set before any setter runs, and assigning an unchanged value does nothing.
 */
using System;
using MailClient.Storage.Data;
using MailClient.Contact;
using MailClient.Schedule.Attendee;
using System.Diagnostics.Contracts;

namespace MailClient.Storage.Application.Schedule
{
    /// <summary>
	/// Represents storage attendee instance, which is used to serve application methods.
	/// It mainly offers application data encapsulation of stored data within intermediate
	/// persistent database layer.
	/// </summary>
	public class Attendee<TItem> : IAttendee where TItem : ScheduleItem<TItem>, new()
    {
        /// <summary>
        /// Reference to main parent.
        /// </summary>
        internal TItem parentItem = null;

        /// <summary>
        /// Reference to data object, all methods access.
        /// </summary>
        internal Data.Attendee dataObject;

        /// <summary>
        /// Creates schedule attendee app wrapper for data object.
        /// </summary>
        /// <param name="storageItem">Storage mail instance.</param>
        /// <param name="parentItem">Reference to schedule item.</param>
        public Attendee(Data.Attendee storageItem, TItem parentItem)
        {
            // Wraps the given record directly, so changes made through this wrapper go into that
            // same data object.
            this.dataObject = storageItem;
            // Every setter uses this reference to bracket the change and report the column name.
            this.parentItem = parentItem;
        }

        /// <summary>
        /// Base constructor for generic schedule item class.
        /// </summary>
        /// <param name="attendee">Source schedule attendee communication interface.</param>
        /// <param name="parentItem">Reference to main schedule item.</param>
        public Attendee(IAttendee attendee, TItem parentItem)
        {
            this.parentItem = parentItem;
            // Builds a new data record from any IAttendee implementation, passing 0 as the first
            // argument; the parent is stored but not notified here.
            this.dataObject = new Data.Attendee(0, attendee);
        }

        /// <summary>
		/// Connected contact.
		/// </summary>
		public IContact Contact
        {
            get
            {
                // The contact is looked up by the stored ContactId on every read, so no contact
                // object is cached in the wrapper.
                return MailClient.Storage.Application.Contact.ContactItem.FindContactById(this.dataObject.ContactId);
            }
            set
            {
                // Only ContactItem values can be linked, because their DataObject.Oid is what gets
                // stored. Any other IContact, and null, is ignored without an error or an update.
                // Unlike the other setters, there is no comparison with the current value first.
                var dataItem = value as MailClient.Storage.Application.Contact.ContactItem;
                if (dataItem != null)
                {
                    parentItem.BeginUpdate();

                    // Setting the contact that is already linked keeps the link as it is.
                    this.dataObject.ContactId = dataItem.DataObject.Oid;

                    parentItem.UpdateField(this, "contactId");
                    parentItem.EndUpdate();
                }

                return;
            }
        }

        /// <summary>
		/// Name.
		/// </summary>
		public string DisplayName
        {
            get
            {
                return this.dataObject.DisplayName;
            }
            set
            {
                // Uses ordinary string equality, so a value that differs only in letter case still
                // counts as a change and is written.
                if (this.DisplayName != value)
                {
                    parentItem.BeginUpdate();
                    this.dataObject.DisplayName = value;
                    parentItem.UpdateField(this, "displayName");
                    parentItem.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Email address.
        /// </summary>
        public string AttendeeAddress
        {
            get
            {
                return this.dataObject.AttendeeAddress;
            }
            set
            {
                if (this.AttendeeAddress != value)
                {
                    parentItem.BeginUpdate();
                    this.dataObject.AttendeeAddress = value;
                    parentItem.UpdateField(this, "attendeeAddress");
                    parentItem.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Status.
        /// </summary>
        public AttendeeType Type
        {
            get
            {
                return this.dataObject.Type;
            }
            set
            {
                // Equals keeps a repeated assignment of the same value from causing an update;
                // Role and PartStatus follow the same pattern.
                if (!this.Type.Equals(value))
                {
                    parentItem.BeginUpdate();
                    this.dataObject.Type = value;
                    parentItem.UpdateField(this, "type");
                    parentItem.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Meeting role.
        /// </summary>
        public AttendeeRole Role
        {
            get
            {
                return this.dataObject.Role;
            }
            set
            {
                if (!this.Role.Equals(value))
                {
                    parentItem.BeginUpdate();
                    this.dataObject.Role = value;
                    parentItem.UpdateField(this, "role");
                    parentItem.EndUpdate();
                }
            }
        }

        /// <summary>
		/// Attending status.
		/// </summary>
		public AttendeePartStatus PartStatus
        {
            get
            {
                return this.dataObject.PartStatus;
            }
            set
            {
                if (!this.PartStatus.Equals(value))
                {
                    parentItem.BeginUpdate();
                    this.dataObject.PartStatus = value;
                    parentItem.UpdateField(this, "partStatus");
                    parentItem.EndUpdate();
                }
            }
        }

        /// <summary>
        /// RSVP.
        /// </summary>
        public bool Rsvp
        {
            get
            {
                // RSVP is one bit inside the data object's Flags rather than a column of its own.
                return (this.dataObject.Flags & AttendeeObjectFlags.Rsvp) != 0;
            }
            set
            {
                if (this.Rsvp != value)
                {
                    parentItem.BeginUpdate();
                    if (value)
                    {
                        this.dataObject.Flags |= AttendeeObjectFlags.Rsvp;
                    }
                    else
                    {
                        // Clearing with the complement mask keeps every other flag bit; the whole
                        // "flags" column is then reported even though only this bit changed.
                        this.dataObject.Flags &= ~AttendeeObjectFlags.Rsvp;
                    }
                    parentItem.UpdateField(this, "flags");
                    parentItem.EndUpdate();
                }
            }
        }

        /// <summary>
        /// To
        /// </summary>
        public string[] DelegatedTo
        {
            get
            {
                return this.dataObject.DelegatedTo;
            }
            set
            {
                // The arrays are compared by length and then element by element in order. The same
                // addresses in another order count as a change and cause an update, while an equal
                // copy does not.
                bool different = value.Length != this.dataObject.DelegatedTo.Length;
                if (!different)
                {
                    for (int i = 0; i < value.Length; i++)
                    {
                        if (value[i] != this.dataObject.DelegatedTo[i])
                        {
                            different = true;
                            break;
                        }
                    }
                }

                if (different)
                {
                    parentItem.BeginUpdate();
                    this.dataObject.DelegatedTo = value;
                    parentItem.UpdateField(this, "delegatedTo");
                    parentItem.EndUpdate();
                }
            }
        }

        /// <summary>
        /// From
        /// </summary>
        public string[] DelegatedFrom
        {
            get
            {
                return this.dataObject.DelegatedFrom;
            }
            set
            {
                // Same ordered, element-by-element comparison as DelegatedTo, so reordering alone
                // triggers an update of "delegatedFrom".
                bool different = value.Length != this.dataObject.DelegatedFrom.Length;
                if (!different)
                {
                    for (int i = 0; i < value.Length; i++)
                    {
                        if (value[i] != this.dataObject.DelegatedFrom[i])
                        {
                            different = true;
                            break;
                        }
                    }
                }

                if (different)
                {
                    parentItem.BeginUpdate();
                    this.dataObject.DelegatedFrom = value;
                    parentItem.UpdateField(this, "delegatedFrom");
                    parentItem.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Sent by.
        /// </summary>
        public string SentBy
        {
            get
            {
                return this.dataObject.SentBy;
            }
            set
            {
                if (this.SentBy != value)
                {
                    parentItem.BeginUpdate();
                    this.dataObject.SentBy = value;
                    parentItem.UpdateField(this, "sentBy");
                    parentItem.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Sequence.
        /// </summary>
        public int LastSequence
        {
            get
            {
                return this.dataObject.LastSequence;
            }
            set
            {
                if (this.LastSequence != value)
                {
                    parentItem.BeginUpdate();
                    this.dataObject.LastSequence = value;
                    parentItem.UpdateField(this, "lastSequence");
                    parentItem.EndUpdate();
                }
            }
        }

        /// <summary>
        /// DtStamp.
        /// </summary>
        public DateTime LastDtStamp
        {
            get
            {
                return this.dataObject.LastDtStamp;
            }
            set
            {
                // DateTime equality compares ticks only, so a value with the same ticks but a
                // different Kind counts as unchanged and is not written.
                if (this.LastDtStamp != value)
                {
                    parentItem.BeginUpdate();
                    this.dataObject.LastDtStamp = value;
                    parentItem.UpdateField(this, "lastDtStamp");
                    parentItem.EndUpdate();
                }
            }
        }
    }
}
