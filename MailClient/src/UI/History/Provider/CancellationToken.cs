namespace MailClient.UI.History.Provider
{
    /// <summary>
    /// This class indicates if an operation was canceled
    /// </summary>
    public class CancellationToken
    {
        #region Members

        /// <summary>
        /// Protected so that CancellationTokenSource can set it; holders of the plain token can
        /// only read it.
        /// </summary>
        protected bool canceled; 

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="canceled">Indicates state.</param>
        public CancellationToken(bool canceled)
        {
            // Passing true creates a token that is already canceled.
            this.canceled = canceled;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the cancel state.
        /// </summary>
        public bool IsCanceled
        {
            get { return this.canceled; }
        }

        #endregion
    }
}
