using System;
using System.Collections.Generic;

using MailClient.iCalendar;

namespace MailClient.Schedule.Itip
{
    /// <summary>
    /// The result of reading one scheduling message for one UID: what it asks for, the matched
    /// items (the series master apart) and the calendar it came in. Only Flags can change later.
    /// </summary>
    public class ItipMessage
    {
        /// <summary>
        /// The result for a calendar that holds neither an event nor a task.
        /// </summary>
        public static readonly ItipMessage UnsupportedMessageResult = new ItipMessage(null, ItipType.UnsupportedItipMessage, 0,
            ItipMessageObject.UnsupportedObject, string.Empty, null, new List<ItipMessageItem>(), null);

        private ItipContext context;
        private ItipType type;
        private ItipMessageFlags flags;
        private ItipMessageObject messageObject;
        private string uid;
        private ItipMessageItem masterItem;
        private List<ItipMessageItem> items;
        private Calendar calendar;

        public ItipMessage(ItipContext context, ItipType type, ItipMessageFlags flags, ItipMessageObject messageObject,
            string uid, ItipMessageItem masterItem, List<ItipMessageItem> items, Calendar calendar)
        {
            this.context = context;
            this.type = type;
            this.flags = flags;
            this.messageObject = messageObject;
            this.uid = uid;
            this.masterItem = masterItem;
            this.items = items;
            this.calendar = calendar;
        }

        public ItipContext Context
        {
            get { return context; }
        }

        public ItipType Type
        {
            get { return type; }
        }

        public ItipMessageFlags Flags
        {
            get { return flags; }
            set { flags = value; }
        }

        /// <summary>
        /// Whether the message carries events or tasks.
        /// </summary>
        public ItipMessageObject MessageObject
        {
            get { return messageObject; }
        }

        public string Uid
        {
            get { return uid; }
        }

        /// <summary>
        /// The item without a recurrence id; null when the message covers single occurrences only.
        /// </summary>
        public ItipMessageItem MasterItem
        {
            get { return masterItem; }
        }

        /// <summary>
        /// Every item of the message, the master included.
        /// </summary>
        public List<ItipMessageItem> Items
        {
            get { return items; }
        }

        public Calendar Calendar
        {
            get { return calendar; }
        }
    }
}
