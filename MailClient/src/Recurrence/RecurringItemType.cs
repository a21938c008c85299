using System;

namespace MailClient.Recurrence
{
    /// <summary>
    /// Describes the type of a given recurring item (single, recurring, occurrence, overridden).
    /// </summary>
    public enum RecurringItemType
    {
        /// <summary>
        /// Single - this item isn't recurring
        /// </summary>
        Single              = 0,
        /// <summary>
        /// Recurring - this is a master item with a recurrence setup
        /// </summary>
        Recurring           = 1,
        /// <summary>
        /// Represents a member of a recurrence
        /// </summary>
        Occurrence          = 2,
        /// <summary>
        /// Represents an "exception" to a recurrence setup
        /// </summary>
        Overriden           = 3
    };
}
