namespace MailClient.Storage
{
    /// <summary>
    /// Describes what type of action was taken in collection's change.
    /// </summary>
    public enum NotifyCollectionChangedAction
    {
        /// <summary>
        /// An item has been added.
        /// </summary>
        Add,

        /// <summary>
        /// An item has been removed.
        /// </summary>
        Remove,

        /// <summary>
        /// An item has been replaced.
        /// </summary>
        Replace,

        /// <summary>
        /// An item has been moved within collection.
        /// </summary>
        Move,

        /// <summary>
        /// Collection's contnet has been changed. Useful when whole collection was refreshed from source.
        /// </summary>
        Reset,
        Change
    }
}
