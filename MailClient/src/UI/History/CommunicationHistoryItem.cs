/*
 * Holds one entry of a communication history: its icon, date, message text, direction, item type,
 * IM type and the source object it was built from. Equals and GetHashCode use only that source
 * object. Two entries built from the same object therefore compare equal whatever their other
 * fields, and they land in the same hash bucket.
 */
using System;
using System.Drawing;
using MailClient.Helpers;
using MailClient.Contact;
using MailClient.Data;
using MailClient.Mail;

namespace MailClient.UI.History
{	
	public class CommunicationHistoryItem : Object
	{
		Image icon;

        /// <summary>
        /// Equality and hashing depend on this public field. Changing it while the item is a
        /// dictionary key or sits in a hash set would leave it under the wrong hash.
        /// </summary>
        public Object underlyingObject;

		public CommunicationHistoryItem(Image icon, DateTime date, string message, 
            HistoryItemDirection direction, CommunicationHistoryItemType type, object obj)
            : this(icon, date, message, direction, type, IMType.Unknown, obj)
		{            
		}

        public CommunicationHistoryItem(Image icon, DateTime date, string message, 
            HistoryItemDirection direction, CommunicationHistoryItemType type, IMType imtype, object obj)
        {
            this.date = date;
            this.message = message;
            this.direction = direction;
            this.type = type;
            this.imType = imtype;
            this.underlyingObject = obj;

            this.icon = icon;
        }

		private DateTime date;
		public DateTime Date
		{
			get
			{
				return date;
			}
		}

		private string message;
		public string Message
		{
			get
			{
				return message;
			}
		}

		private HistoryItemDirection direction;
		public HistoryItemDirection Direction
		{
			get
			{
				return direction;
			}
		}

		private CommunicationHistoryItemType type;
		public CommunicationHistoryItemType Type
		{
			get
			{
				return type;
			}
		}

		private IMType imType;
		public IMType IMType
		{
			get
			{
				return imType;
			}
		}

		public Object Object
		{
			get
			{
				return underlyingObject;
			}
		}

        public override bool Equals(object obj)
        {
            CommunicationHistoryItem item = obj as CommunicationHistoryItem;
            if (item == null)
                return false;

            // The static Object.Equals handles nulls, so two items that both have a null source
            // object compare equal.
            return Object.Equals(this.Object, item.Object);
        }

        public override int GetHashCode()
        {
            // With no source object, the hash falls back to the inherited reference-based hash.
            if(Object != null)
                return Object.GetHashCode(); 

            return base.GetHashCode();
        }


        public System.Drawing.Image Icon
        {
            get { return icon; }
        }
    }
}
