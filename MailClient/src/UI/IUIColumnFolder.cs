namespace MailClient.UI
{
    /// <summary>
    /// A folder whose item lists keep their column configuration (ColumnConfig) under an id.
    /// </summary>
    public interface IUIColumnFolder
    {
        /// <summary>
        /// The id of the folder's column configuration; 0 for a folder that is not stored.
        /// </summary>
        long ColumnConfigId { get; }
    }
}
