namespace MailClient.Task
{
    /// <summary>
    /// The status of a task.
    /// </summary>
    public enum TaskStatus
    {
        /// <summary>
        /// No status, initial status of a task.
        /// </summary>
        NoStatus = 1,
        /// <summary>
        /// Task needs action, e.g. it hasn't been started yet.
        /// </summary>
        NeedsAction = 2,
        /// <summary>
        /// Task is completed.
        /// </summary>
        Completed = 3,
        /// <summary>
        /// Task is in process.
        /// </summary>
        InProcess = 4,
        /// <summary>
        /// Task is cancelled.
        /// </summary>
        Cancelled = 5
    }
}
