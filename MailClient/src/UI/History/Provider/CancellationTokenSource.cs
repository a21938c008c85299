namespace MailClient.UI.History.Provider
{
    /// <summary>
    /// This class represents a cancellation token source.
    /// </summary>
    public class CancellationTokenSource : CancellationToken
    {
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="canceled">Indicates state.</param>
        public CancellationTokenSource(bool canceled)
            : base(canceled)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Cancel an operation for which the instance is a token.
        /// </summary>
        public void Cancel()
        {
            // Cancellation is one-way: nothing in these classes resets the flag to false.
            this.canceled = true;
        }

        #endregion
    }
}
