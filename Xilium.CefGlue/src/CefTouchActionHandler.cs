namespace Xilium.CefGlue
{
    /// <summary>
    /// Implement this class to handle touch action notifications.
    /// </summary>
    public abstract class CefTouchActionHandler
    {
        /// <summary>
        /// Called to handle a touch action.
        /// </summary>
        protected virtual void HandleAction(string action)
        {
        }
    }
}
