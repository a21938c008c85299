using System;

namespace MailClient.Recurrence
{
    /// <summary>
    /// When Type is Recurring, Start and End belong to the master item and the occurrences come
    /// from Recurrence. Type can be Single, Recurring, Occurrence or Overriden.
    /// </summary>
    public interface IRecurringItem
    {
        /// <summary>
        /// Gets or sets the item's starting time. In case this Recurring Item is NOT an Occurrance is represents the beginning of the master item that all the recurrences are derived from
        /// </summary>
        DateTime Start { get; set; }
        
        /// <summary>
        /// Gets or sets the item's ending time. In case this Recurring Item is NOT an Occurrance is represents the end of the master item that all the recurrences are derived from
        /// </summary>
        DateTime End { get; set; }

        /// <summary>
        /// Gets the parent recurring item
        /// </summary>
        IRecurringItem ParentItem { get; }

        /// <summary>
        /// Gets the type of this recurring item.
        /// </summary>
        RecurringItemType Type { get; }

        /// <summary>
        /// Gets the recurrence rule of this item.
        /// </summary>
        IRecurrenceRule Recurrence { get; }
        /// <summary>
        /// Gets the recurrence id
        /// </summary>
        DateTime RecurrenceId { get; }
    }
}
